// STAND-IN for the ERP's SOAP services, which can't be had here: hosts LoginManager/LoginManager.asmx
// and TBServices/TBServices.asmx under the URL it is given, with the program's own contracts.
// Usage: ErpServer.exe http://127.0.0.1:8090/ user:password [user:password ...]
// Customers are kept by ExternalCode (a CustSupp is given to those without one); sale documents
// must name a stored customer's CustSupp; any other document is kept as it is. Nothing is saved.
using Beltabex.WebSocket.MicroareaLoginManager;
using Beltabex.WebSocket.MicroareaTbServices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;

namespace ErpServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ErpServer : MicroareaLoginManagerSoap, TbServicesSoap, IDisposable
    {
        public const int LOGIN_OK = 0;
        public const int LOGIN_REFUSED = 1;
        private static readonly XNamespace CustomerNs = "http://www.microarea.it/Schema/2004/Smart/ERP/CustomersSuppliers/Customers/Standard/DefaultLight.xsd";
        private static readonly XNamespace InvoiceNs = "http://www.microarea.it/Schema/2004/Smart/ERP/Sales/Invoice/Standard/DefaultLight.xsd";

        private readonly Dictionary<string, string> _users;
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly ServiceHost _host;
        private int _lastCustSupp;

        /// <summary>Customers by ExternalCode.</summary>
        public ConcurrentDictionary<string, XDocument> Customers { get; } = new ConcurrentDictionary<string, XDocument>();

        /// <summary>Every other document, in the order received.</summary>
        public ConcurrentQueue<XDocument> Documents { get; } = new ConcurrentQueue<XDocument>();

        public ErpServer(string url, IEnumerable<string> users)
        {
            _users = users.Select(u => u.Split(new[] { ':' }, 2)).ToDictionary(u => u[0], u => u.Length > 1 ? u[1] : "");
            _host = new ServiceHost(this, new Uri(url.EndsWith("/") ? url : url + "/"));
            _host.AddServiceEndpoint(typeof(MicroareaLoginManagerSoap), new BasicHttpBinding(), "LoginManager/LoginManager.asmx");
            _host.AddServiceEndpoint(typeof(TbServicesSoap), new BasicHttpBinding(), "TBServices/TBServices.asmx");
            _host.Open();
        }

        public static void Main(string[] args)
        {
            using (new ErpServer(args[0], args.Skip(1)))
            {
                Console.WriteLine($"ERP stand-in listening on {args[0]}; Ctrl+C stops it.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _host.Close();
        }

        public int LoginCompact(ref string userName, ref string companyName, string password, string productKey, bool overwriteLogin, out string authenticationToken)
        {
            authenticationToken = null;
            if (userName == null || !_users.TryGetValue(userName, out var expected) || expected != password)
                return LOGIN_REFUSED;
            authenticationToken = Guid.NewGuid().ToString();
            _tokens[authenticationToken] = userName;
            return LOGIN_OK;
        }

        public void LogOff(string authenticationToken)
        {
            _tokens.TryRemove(authenticationToken ?? "", out _);
        }

        public bool SetData(string authenticationToken, string xmlData, DateTime applicationDate, MicroareaTBServicesTransactionIdentifier transactionIdentifier, bool useApproved, out string xmlResult)
        {
            if (!_tokens.ContainsKey(authenticationToken ?? ""))
            {
                xmlResult = "Invalid authentication token.";
                return false;
            }

            var document = XDocument.Parse(xmlData);
            var customer = document.Descendants(CustomerNs + "CustomersSuppliers").FirstOrDefault();
            var saleDocument = document.Descendants(InvoiceNs + "SaleDocument").FirstOrDefault();
            if (customer != null)
            {
                var externalCode = (string)customer.Element(CustomerNs + "ExternalCode");
                if (customer.Element(CustomerNs + "CustSupp") == null)
                    customer.Add(new XElement(CustomerNs + "CustSupp", "C" + System.Threading.Interlocked.Increment(ref _lastCustSupp).ToString("00000")));
                Customers[externalCode] = document;
                Console.WriteLine($"Customer {externalCode} stored as {(string)customer.Element(CustomerNs + "CustSupp")}.");
            }
            else
            {
                var custSupp = (string)saleDocument?.Element(InvoiceNs + "CustSupp");
                if (saleDocument != null && !Customers.Values.Any(c => c.Descendants(CustomerNs + "CustSupp").Any(e => e.Value == custSupp)))
                {
                    xmlResult = $"Customer {custSupp} not found.";
                    return false;
                }
                Documents.Enqueue(document);
                Console.WriteLine($"Document {document.Root.Name.LocalName} stored ({Documents.Count} in all).");
            }
            xmlResult = document.ToString();
            return true;
        }

        public ArrayOfString GetData(string authenticationToken, string xmlParameters, DateTime applicationDate, int maxRecords, MicroareaTBServicesTransactionIdentifier transactionIdentifier, PagingModes pagingMode, bool useApproved)
        {
            if (!_tokens.ContainsKey(authenticationToken ?? ""))
                throw new FaultException("Invalid authentication token.");

            var externalCode = (string)XDocument.Parse(xmlParameters).Descendants(CustomerNs + "ExternalCode").FirstOrDefault();
            var found = externalCode != null && Customers.TryGetValue(externalCode, out var customer)
                ? customer.ToString()
                : new XDocument(new XElement(CustomerNs + "Customers", new XAttribute(XNamespace.Xmlns + "maxs", CustomerNs))).ToString();
            return new ArrayOfString { found };
        }
    }
}
