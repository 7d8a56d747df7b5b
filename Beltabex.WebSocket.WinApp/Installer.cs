/*
 * Runs setup once the installer commits. It opens two TCP ports in the firewall's current profile,
 * grants the Everyone group broad access to the application's folder under common application
 * data, and then has CertManager reinstall a certificate. Each step is logged in order. The first
 * exception stops the remaining steps, is logged, and makes CompleteSetup return false.
 */
using NetFwTypeLib;
using Beltabex.WebSocket.Core;
using System;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Beltabex.WebSocket.WinApp
{
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private ILogger Logger => LoggerManager.GetLogger("Installer");

        public Installer()
        {
            // Init runs before the Committed handler is attached, so logging is set up before any
            // setup step can log.
            LoggerManager.Init("BeltabexWebSocket.Installer", new NLogLoggerManager());
            this.Committed += Installer_Committed;
        }

        private void Installer_Committed(object sender, InstallEventArgs e)
        {
            CompleteSetup();
        }

        /// <summary>
        /// Returns true only if all three steps finish. Exceptions are caught here, and the
        /// Committed handler discards the result, so a failure only shows up in the log.
        /// </summary>
        internal bool CompleteSetup()
        {
            try
            {
                Logger.Log(LogLevel.Info, "Opening firewall port ...");
                OpenFirewallPort();
                Logger.Log(LogLevel.Info, "Making program folder as 'public' ...");
                MakeProgramDataFolderPublic();
                Logger.Log(LogLevel.Info, "Checking Beltabex Certificates ...");
                CertManager.ReInstallCertificate();
                Logger.Log(LogLevel.Info, "Setup completed.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(LogLevel.Error, "Error during Utilities setup", ex);
                return false;
            }
        }

        private void OpenFirewallPort()
        {
            // The firewall manager and port objects are created from COM class IDs. The rules go
            // only to GloballyOpenPorts of the current profile.
            INetFwMgr mgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("304CE942-6E39-40D8-943A-B913C40C9CD4")));
            INetFwOpenPorts openPorts = mgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
            Type FwPortType = Type.GetTypeFromCLSID(new Guid("0CA545C6-37AD-4A6C-BF92-9F7610067EF5"));

            INetFwOpenPort port = (INetFwOpenPort)Activator.CreateInstance(FwPortType);
            port.Port = 8181; //This sets the port number
            port.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;//Set the protocol
            port.Name = "SolneTix";
            // Each rule needs its own port instance, which is why a second CreateInstance follows.
            openPorts.Add(port);

            INetFwOpenPort port1 = (INetFwOpenPort)Activator.CreateInstance(FwPortType);
            port1.Port = 8185; //This sets the port number
            port1.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;//Set the protocol
            port1.Name = "SolneTix Secure";
            openPorts.Add(port1);
            openPorts = null;
        }

        private void MakeProgramDataFolderPublic()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BeltabexWebSocket");
            // GetAccessControl throws if the folder does not exist, and CompleteSetup catches that
            // as a failure.
            DirectorySecurity ds = Directory.GetAccessControl(folder);
            // The world SID gets read, write, append, delete and execute, but not the right to
            // change permissions. ObjectInherit with ContainerInherit extends the rule to files
            // and subfolders.
            FileSystemAccessRule fsar = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile |
                FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions |
                FileSystemRights.Synchronize, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
            ds.AddAccessRule(fsar);
            // The added rule only takes effect once the descriptor is written back here.
            Directory.SetAccessControl(folder, ds);
        }
    }
}
