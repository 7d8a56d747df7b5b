using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Beltabex.WebSocket.Core
{
    /// <summary>
    /// The certificate that ships beside the program (PKCS#12) and that the secure server serves.
    /// </summary>
    public static class CertManager
    {
        private const string CERTIFICATE_FILE = "BeltabexWebSocket.pfx";
        private const string CERTIFICATE_PASSWORD = "BeltabexWebSocket";

        public static X509Certificate2 GetCertificate()
        {
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CERTIFICATE_FILE), CERTIFICATE_PASSWORD,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        }

        /// <summary>
        /// Removes the certificate from the LocalMachine My and Root stores and adds it again.
        /// </summary>
        public static void ReInstallCertificate()
        {
            var certificate = GetCertificate();
            foreach (var storeName in new[] { StoreName.My, StoreName.Root })
            {
                var store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    foreach (var installed in store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false))
                        store.Remove(installed);
                    store.Add(certificate);
                }
                finally
                {
                    store.Close();
                }
            }
        }
    }
}
