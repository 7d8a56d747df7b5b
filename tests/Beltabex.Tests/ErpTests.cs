/*
 * Tests how receipts, customers and invoices travel from the running program to an ERP server run
 * in-process on the loopback address. Each test builds a login Command and encrypts every document
 * with TestProgram.Encrypt, as the web page would. It sends them through TestProgram.Exchange,
 * then checks the JSON tally in the reply's Message and what the server stored in Documents and
 * Customers. Whether the login succeeds depends only on the password matching the server's
 * credential pair.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Beltabex.Tests
{
    /// <summary>The ERP exports through the program's server, to the ERP stand-in on 127.0.0.1.</summary>
    public class ErpTests : IDisposable
    {
        /// <summary>
        /// The in-process server listens on this address, and every command names it as its
        /// EndpointUrl, so the program's exports land in _erp.
        /// </summary>
        private const string ErpUrl = "http://127.0.0.1:8090/";
        private static readonly XNamespace CustomerNs = "http://www.microarea.it/Schema/2004/Smart/ERP/CustomersSuppliers/Customers/Standard/DefaultLight.xsd";
        private static readonly XNamespace InvoiceNs = "http://www.microarea.it/Schema/2004/Smart/ERP/Sales/Invoice/Standard/DefaultLight.xsd";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh server with empty
        /// Documents and Customers, which Dispose closes afterwards; the single user:password pair
        /// decides which Command logs in.
        /// </summary>
        private readonly ErpServer.ErpServer _erp = new ErpServer.ErpServer(ErpUrl, new[] { "mario:segreta" });

        public void Dispose()
        {
            _erp.Dispose();
        }

        /// <summary>
        /// Wraps a payload in the login envelope; only the password varies between tests, and
        /// "segreta" is the one that matches the server's pair.
        /// </summary>
        private static string Command(string password, string payload) =>
            $"<Command><EndpointUrl>{ErpUrl}</EndpointUrl><CompanyName>Demo</CompanyName><Username>mario</Username>" +
            $"<Password>{password}</Password><ProductKey>KEY</ProductKey>{payload}</Command>";

        /// <summary>
        /// Each document travels encrypted, as the text of an element named after its kind.
        /// </summary>
        private static string Encrypted(string node, XElement document) => $"<{node}>{TestProgram.Encrypt(document.ToString())}</{node}>";

        private static string Customer(string externalCode, string name) => Encrypted("Customer",
            new XElement(CustomerNs + "Customers", new XElement(CustomerNs + "Data", new XElement(CustomerNs + "CustomersSuppliers",
                new XElement(CustomerNs + "ExternalCode", externalCode), new XElement(CustomerNs + "CompanyName", name)))));

        private static string Invoice(string externalCode) => Encrypted("Invoice",
            new XElement(InvoiceNs + "Invoice", new XElement(InvoiceNs + "Data", new XElement(InvoiceNs + "SaleDocument",
                new XElement(InvoiceNs + "CustSupp", externalCode)))));

        [Fact]
        public void TwoReceiptsReachTheErp()
        {
            var receipts = Encrypted("Receipt", new XElement("Receipt", new XElement("Number", 1))) +
                Encrypted("Receipt", new XElement("Receipt", new XElement("Number", 2)));

            // The tally of the batch comes back as a JSON string inside the reply's Message.
            var reply = TestProgram.Exchange("/MagoReceipt", 1, Command("segreta", receipts)).Single();

            Assert.True((bool)reply["Success"], (string)reply["Message"]);
            var tally = JObject.Parse((string)reply["Message"]);
            Assert.Equal(2, (int)tally["SuccessCount"]);
            Assert.Equal(0, (int)tally["FailCount"]);
            Assert.Equal(new[] { "1", "2" }, _erp.Documents.Select(d => d.Root.Element("Number").Value));
        }

        [Fact]
        public void AWrongPasswordFailsTheLogin()
        {
            var reply = TestProgram.Exchange("/MagoReceipt", 1, Command("sbagliata", "")).Single();

            Assert.False((bool)reply["Success"]);
            Assert.Equal($"Error {ErpServer.ErpServer.LOGIN_REFUSED} during MagicLink authentication.", (string)reply["Message"]);
        }

        [Fact]
        public void CustomersAreUpdatedOrAddedAndInvoicesCarryTheirCustSupp()
        {
            TestProgram.Exchange("/MagoInvoice", 1, Command("segreta", Customer("E1", "Rossi")));
            // The server gives the customer its own CustSupp code when it is first added; the code
            // is kept to check that a later update leaves it unchanged.
            var knownCustSupp = _erp.Customers["E1"].Descendants(CustomerNs + "CustSupp").Single().Value;

            // Five items in one batch: an update of E1, a new customer E2, and invoices for the
            // unknown E9 and for both known customers.
            var reply = TestProgram.Exchange("/MagoInvoice", 1,
                Command("segreta", Customer("E1", "Rossi Srl") + Customer("E2", "Bianchi") + Invoice("E9") + Invoice("E1") + Invoice("E2"))).Single();

            var tally = JObject.Parse((string)reply["Message"]);
            // Only the three invoices count in the tally: E1 and E2 succeed, and E9 fails with one
            // log entry that names it.
            Assert.Equal(2, (int)tally["SuccessCount"]);
            Assert.Equal(1, (int)tally["FailCount"]);
            Assert.Contains("E9", (string)tally["ExceptionLog"].Single());
            Assert.Equal(2, _erp.Customers.Count);
            var known = _erp.Customers["E1"].Descendants(CustomerNs + "CustomersSuppliers").Single();
            Assert.Equal("Rossi Srl", known.Element(CustomerNs + "CompanyName").Value);
            Assert.Equal(knownCustSupp, known.Element(CustomerNs + "CustSupp").Value);
            var newCustSupp = _erp.Customers["E2"].Descendants(CustomerNs + "CustSupp").Single().Value;
            // The stored invoices hold the server's CustSupp codes in place of the external codes
            // they were sent with, in the order they were sent.
            Assert.Equal(new[] { knownCustSupp, newCustSupp }, _erp.Documents.Select(d => d.Descendants(InvoiceNs + "CustSupp").Single().Value));
        }
    }
}
