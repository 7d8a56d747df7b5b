/*
 * Checks the program's servers at the protocol edge. Both the plain and the TLS endpoint route a
 * Utilities command, and unknown paths, unknown services and non-XML text each get a failure
 * reply. Reinstalling the certificate leaves no duplicate in the machine stores.
 */
using Beltabex.WebSocket.Core;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Beltabex.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// A gate command without an IPAddress is rejected before any device is contacted, which
        /// gives a fixed BAD_IPADDRESS reply without hardware.
        /// </summary>
        private const string GateWithoutAddress = "<Command><Service>AccessDeviceOpen</Service><Model>AxessX1X2</Model></Command>";

        [Theory]
        [InlineData("ws://127.0.0.1:8181")]
        [InlineData("wss://127.0.0.1:8185")]
        public void BothServersAnswerAUtilitiesCommand(string server)
        {
            // The ws server on 8181 and the wss server on 8185 must route the same way.
            var reply = TestProgram.Exchange(server, "/Utilities", 1, GateWithoutAddress).Single();

            Assert.False((bool)reply["Success"]);
            Assert.Equal("BAD_IPADDRESS", (string)reply["Message"]);
        }

        [Fact]
        public void UnknownPathServiceOrXmlGetAFailureReply()
        {
            var unknownPath = TestProgram.Exchange("/Nothing", 1, GateWithoutAddress).Single();
            // Both messages go on one connection and each gets its own reply, so a bad message
            // does not stop the next one being answered.
            var replies = TestProgram.Exchange("/Utilities", 2, "<Command><Service>Nothing</Service></Command>", "not xml");

            Assert.False((bool)unknownPath["Success"]);
            Assert.Contains("/Nothing", (string)unknownPath["Message"]);
            Assert.False((bool)replies[0]["Success"]);
            Assert.Contains("'Nothing' not supported", (string)replies[0]["Message"]);
            Assert.False((bool)replies[1]["Success"]);
        }

        [Fact]
        public void ReInstallCertificateLeavesItOnceInEachStore()
        {
            // Called twice, so the second install must replace the certificate rather than add
            // another copy.
            CertManager.ReInstallCertificate();
            CertManager.ReInstallCertificate();

            var thumbprint = CertManager.GetCertificate().Thumbprint;
            foreach (var storeName in new[] { StoreName.My, StoreName.Root })
            {
                var store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // Exactly one certificate with this thumbprint is allowed in each LocalMachine
                // store.
                Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
                store.Close();
            }
        }
    }
}
