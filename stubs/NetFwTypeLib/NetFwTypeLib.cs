// STAND-IN for the Windows Firewall COM type library (NetFwTypeLib): only the interfaces and
// members that the Installer calls. The objects behind them are Windows COM classes, so this
// builds everywhere and works on Windows only (late bound, through IDispatch, by member name).
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256
    }

    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwProfile
    {
        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    [ComImport, Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwOpenPorts
    {
        void Add(INetFwOpenPort port);
    }

    [ComImport, Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwOpenPort
    {
        string Name { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        int Port { get; set; }
    }
}
