/*
 * Drives the hardware services by sending Command XML over a WebSocket to the program's Utilities
 * and AxessTMCUSB paths and reading the JSON replies. These services are gate opening, pad
 * signing, the fiscal register and the badge reader. Each gate test pairs a model with a listener
 * from TestProgram.Device on that worker's port and compares the first line the listener receives.
 * The signing and register tests turn process-wide licence flags and an environment variable on
 * for their run and reset them in finally, which depends on tests not running in parallel.
 */
using Beltabex.WebSocket.Parsers.AccessDevice;
using Beltabex.WebSocket.ServiceModel.Responses;
using Florentis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using Xunit;

namespace Beltabex.Tests
{
    /// <summary>The hardware jobs through the running program's server, as a web page drives them.</summary>
    public class JobTests
    {
        private static string Gate(string model) =>
            "<Command><Service>AccessDeviceOpen</Service><IPAddress>127.0.0.1</IPAddress><Model>" + model + "</Model>" +
            "<DeviceUID>G7</DeviceUID><Message>Benvenuto</Message><Beep>true</Beep><RelayTime>1500</RelayTime></Command>";

        /// <summary>
        /// The JSON request is escaped with SecurityElement.Escape so its quotes and angle brackets
        /// survive as the text of the Request element.
        /// </summary>
        private static string Utilities(string service, object request) =>
            $"<Command><Service>{service}</Service><Request>{SecurityElement.Escape(JsonConvert.SerializeObject(request))}</Request></Command>";

        [Theory]
        [InlineData("AxessX1X2", AxessX1Worker.PORT, "OPEN;G7;Benvenuto;1;1500")]
        [InlineData("Ivrea125", IvreaWebWorker.PORT, "GET /open?uid=G7&message=Benvenuto&beep=1&relay=1500 HTTP/1.1")]
        [InlineData("BeltabexLAC", BeltabexLACWorker.PORT, "LAC OPEN UID=G7 RELAY=1500 BEEP=1 MSG=Benvenuto")]
        public void EachGateFamilyOpensItsDevice(string model, int port, string expected)
        {
            // Device binds the worker's port before the exchange starts; only the model that
            // speaks HTTP gets an HTTP answer written back, and the others get no answer.
            var device = TestProgram.Device(port, model.StartsWith("Ivrea") ? "HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n" : null);

            var reply = TestProgram.Exchange("/Utilities", 1, Gate(model)).Single();

            Assert.True((bool)reply["Success"], (string)reply["Message"]);
            // The first line the device receives must match the wire format expected for that
            // model, built from the UID, message, beep flag and relay time in Gate.
            Assert.Equal(expected, device.Result);
        }

        [Fact]
        public void AGateThatDoesNotAnswerGivesAFailureReply()
        {
            // Nothing listens on the device port here, so the open fails, and the failure comes
            // back as a reply rather than ending the connection.
            var reply = TestProgram.Exchange("/Utilities", 1, Gate("AxessX1X2")).Single();

            Assert.False((bool)reply["Success"]);
        }

        private static readonly object SignatureRequest = new
        {
            LicenceKey = "no-key",
            EnableConfirm = true,
            ConfirmText = "Accetto le condizioni",
            ConfirmLabel_Next = "Avanti",
            ConfirmLabel_Cancel = "Annulla",
            SignatureAreas = new[]
            {
                new { AreaID = "A1", Who = "Mario Rossi", Why = "Contratto" },
                new { AreaID = "A2", Who = "Anna Bianchi", Why = "Privacy" }
            }
        };

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TwoAreasAreSignedOnlyWithTheLicence(bool licensed)
        {
            // The environment variable sets how the pad's signer behaves, and
            // DynamicCapture.Licensed gates the capture; both belong to the whole process, so
            // finally resets them.
            Environment.SetEnvironmentVariable("FLORENTIS_SIGNER", "next sign");
            DynamicCapture.Licensed = licensed;
            try
            {
                var reply = TestProgram.Exchange("/Utilities", 1, Utilities("PdfSignature", SignatureRequest)).Single();

                // Without the licence, the service reports that no pad is connected.
                if (!licensed)
                {
                    Assert.False((bool)reply["Success"]);
                    Assert.Equal((int)PdfSignatureResponseStatus.NoPadConnected, (int)reply["Status"]);
                    return;
                }
                Assert.True((bool)reply["Success"]);
                Assert.Equal((int)PdfSignatureResponseStatus.Signed, (int)reply["Status"]);
                var signatures = reply["SignaturesData"].ToArray();
                // One signature comes back for each area, in the order of SignatureAreas.
                Assert.Equal(new[] { "A1", "A2" }, signatures.Select(s => (string)s["AreaID"]));
                foreach (var signature in signatures)
                {
                    // Each Data field is a base64 PNG image 300 pixels wide.
                    using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)signature["Data"]))))
                    {
                        Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid, image.RawFormat.Guid);
                        Assert.Equal(300, image.Width);
                    }
                }
            }
            finally
            {
                DynamicCapture.Licensed = false;
                Environment.SetEnvironmentVariable("FLORENTIS_SIGNER", null);
            }
        }

        /// <summary>
        /// Base request for the register over Ethernet; JObject.Merge adds the command's own
        /// parameters as more top-level properties.
        /// </summary>
        private static string Register(string tickets, string command, object parameters = null)
        {
            var request = JObject.FromObject(new { Type = "EpsonFP", ECRConnection = "Ethernet", IPAddress = "localhost", TicketsPath = tickets, Command = command });
            if (parameters != null)
                request.Merge(JObject.FromObject(parameters));
            return Utilities("ZucchettiDriver", request);
        }

        [Fact]
        public void TheRegisterAnswersFromItsJournal()
        {
            // A new temporary folder for each run, so the register's journal starts empty.
            var tickets = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var percorso = Path.Combine(tickets, "corrispettivi");
            var conto = new[]
            {
                new { Descrizione = "Caffe", Prezzo = 1.5, Quantita = 2.0, Aliquota = 22.0 },
                new { Descrizione = "Brioche", Prezzo = 3.2, Quantita = 1.0, Aliquota = 22.0 }
            };
            // Worked example: 1.5 × 2 + 3.2 × 1 = 6.2 total; 6.2 / 1.22 = 5.0819…, rounded to 5.08
            // taxable; tax is 6.2 − 5.08 = 1.12, which the file must show.
            double totale = conto.Sum(c => c.Prezzo * c.Quantita);
            double imponibile = Math.Round(totale / 1.22, 2);
            var corrispettivo = new
            {
                Percorso = percorso,
                PartitaIVA = "01234567890",
                ProgressivoInvio = "1",
                ProgressivoFile = "A",
                Elenco = new[] { new { Aliquota = 22.0, Data = DateTime.Today.ToOADate(), ImponibileImporto = imponibile, Imposta = totale - imponibile, Numero = "1", TipoRiga = 1 } }
            };
            ECRDriver.ECRDriver.Licensed = true;
            try
            {
                // Six commands on one connection, with the replies read back in the same order, so
                // replies[i] answers the i-th command.
                var replies = TestProgram.Exchange("/Utilities", 6,
                    Register(tickets, "StampaScontrino", new { Conto = conto }),
                    Register(tickets, "GetStatoCassa"),
                    Register(tickets, "ChiusuraFiscale"),
                    Register(tickets, "CreaFileCorrispettivi", new { Corrispettivo = corrispettivo }),
                    Register(tickets, "AnnullaScontrinoManuale", new { StringParam1 = "RT1", StringParam2 = "01/12/2026", IntParam1 = 7, IntParam2 = 3, Conto = conto }),
                    Register(tickets, "StampaGiornaleDiFondo", new { DateParam1 = DateTime.Today, DateParam2 = DateTime.Today }));

                Assert.All(replies, r => Assert.True((bool)r["Success"], r.ToString()));
                // The receipt total 6.20 comes from conto, and the document number is 1 for the
                // first receipt in a new folder.
                Assert.Equal("6.20", (string)replies[0]["Errori"]["Dati"]);
                Assert.Equal("1", (string)replies[0]["Errori"]["NDocumento"]);
                Assert.Contains("totale 6.20", (string)replies[1]["StatoRT"]["Stato"]);
                Assert.Equal(3, (int)replies[1]["StatoRT"]["OccupazioneDGFE"]);
                Assert.Equal("6.20", (string)replies[2]["Errori"]["Dati"]);
                Assert.Equal("1", (string)replies[2]["Errori"]["Chiusura"]);
                // The reply to the fourth command carries in Message the path of the XML file
                // written under percorso.
                var file = XDocument.Load((string)replies[3]["Message"]);
                Assert.StartsWith(percorso, (string)replies[3]["Message"]);
                Assert.Equal("1.12", (string)file.Root.Element("Totale").Attribute("Imposta"));
                // The void issued by the fifth command shows up in the journal printed by the
                // sixth, with IntParam2, IntParam1 and StringParam2 in that order.
                Assert.Contains("ANNULLO 3-7 del 01/12/2026", (string)replies[5]["Errori"]["Dati"]);
            }
            finally
            {
                ECRDriver.ECRDriver.Licensed = false;
            }
        }

        [Fact]
        public void WithoutTheLicenceARegisterCommandFails()
        {
            // ECRDriver.Licensed is false here, because the journal test sets it true only inside
            // its try.
            var reply = TestProgram.Exchange("/Utilities", 1, Register(Path.GetTempPath(), "GetStatoCassa")).Single();

            Assert.False((bool)reply["Success"]);
            Assert.Contains("Licenza", (string)reply["StatoRT"]["Stato"]);
        }

        [Fact]
        public void WithoutAReaderOrACommandTypeTheBadgeReaderFails()
        {
            // Two messages on one connection: the first names a command while no reader is
            // attached, and the second has no CommandType at all.
            var replies = TestProgram.Exchange("/AxessTMCUSB", 2, "<Command><CommandType>ReadBadgeNumber</CommandType></Command>", "<Command/>");

            Assert.False((bool)replies[0]["Success"]);
            Assert.False((bool)replies[1]["Success"]);
            Assert.Contains("CommandType", (string)replies[1]["Message"]);
        }
    }
}
