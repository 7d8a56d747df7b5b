/*
 * Runs services built by UtilitiesServiceFactory directly, without a socket. It reads what they
 * send through a ConnectionInfo whose callback feeds a blocking queue. Some checks use the
 * response that Run returns and others the JSON sent through the connection, since a service may
 * return its reply, send it, or do both.
 */
using Beltabex.WebSocket;
using Beltabex.WebSocket.Core;
using Beltabex.WebSocket.ServiceModel.Responses;
using Beltabex.WebSocket.Services;
using Florentis;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Security;
using System.Xml;
using Xunit;

namespace Beltabex.Tests
{
    /// <summary>The services as the Utilities factory builds them, replying through a connection.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Every JSON reply a service sends through the connection lands here, in order.
        /// </summary>
        private readonly BlockingCollection<string> _sent = new BlockingCollection<string>();

        public LibraryTests()
        {
            // xUnit creates an instance for each test, so the logger is set up before every test;
            // the services log through it.
            LoggerManager.Init("BeltabexWebSocket.Tests", new NLogLoggerManager());
        }

        private IUtilitiesService CreateService(string service, string children)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml($"<Command><Service>{service}</Service>{children}</Command>");
            // The service comes straight from the factory, and the connection's send callback is
            // _sent.Add.
            return new UtilitiesServiceFactory().CreateService(new ConnectionInfo(_sent.Add), xmlDocument);
        }

        private JObject NextReply()
        {
            // Waits up to 20 seconds, since a service may send its reply from another thread after
            // Run returns.
            Assert.True(_sent.TryTake(out var json, TimeSpan.FromSeconds(20)), "no reply sent");
            return JObject.Parse(json);
        }

        [Theory]
        [InlineData("<Model>AxessX1X2</Model>", "BAD_IPADDRESS")]
        [InlineData("<IPAddress>127.0.0.1</IPAddress><Model>Turnstile9000</Model>", "MODEL_NOTSUPPORTED")]
        public void AccessDeviceOpenRefusesWhatItCannotOpen(string children, string message)
        {
            var response = CreateService("AccessDeviceOpen", children).Run();

            Assert.False(response.Success);
            Assert.Equal(message, response.Message);
        }

        [Fact]
        public void ZucchettiDriverWrapsACommandFailureIntoAFailureReply()
        {
            var request = "{\"Command\":\"StampaGiornaleDiFondo\",\"TicketsPath\":\"tickets\"}";

            // A request with no licence or register type makes the command fail; Run returns that
            // failure and also sends the same message through the connection.
            var response = CreateService("ZucchettiDriver", $"<Request>{SecurityElement.Escape(request)}</Request>").Run();

            Assert.False(response.Success);
            Assert.StartsWith("Error On Running Command 'StampaGiornaleDiFondo'", response.Message);
            Assert.Equal(response.Message, (string)NextReply()["Message"]);
        }

        [Fact]
        public void CancelOnThePadsConfirmScreenGivesACanceledReplyAndFreesThePad()
        {
            Environment.SetEnvironmentVariable("FLORENTIS_SIGNER", "cancel sign");
            DynamicCapture.Licensed = true;
            var request = "{\"EnableConfirm\":true,\"ConfirmText\":\"Accetto\",\"ConfirmLabel_Next\":\"Avanti\",\"ConfirmLabel_Cancel\":\"Annulla\"," +
                "\"SignatureAreas\":[{\"AreaID\":\"A1\",\"Who\":\"Mario Rossi\",\"Why\":\"Contratto\"}]}";
            try
            {
                // With confirmation on, Run returns null and the reply arrives only through the
                // connection.
                Assert.Null(CreateService("PdfSignature", $"<Request>{SecurityElement.Escape(request)}</Request>").Run());

                var reply = NextReply();
                Assert.False((bool)reply["Success"]);
                Assert.Equal((int)PdfSignatureResponseStatus.Canceled, (int)reply["Status"]);

                // Replace flips only EnableConfirm, the sole "true" in the request; a Signed reply
                // here shows the cancel left the pad free for the next capture.
                CreateService("PdfSignature", $"<Request>{SecurityElement.Escape(request.Replace("true", "false"))}</Request>").Run();
                Assert.Equal((int)PdfSignatureResponseStatus.Signed, (int)NextReply()["Status"]);
            }
            finally
            {
                DynamicCapture.Licensed = false;
                Environment.SetEnvironmentVariable("FLORENTIS_SIGNER", null);
            }
        }
    }
}
