/*
 * Base for parsers that push documents to the TbServices web service. ParseMessage logs in through
 * LoginManager with the endpoint and credentials found in the command XML, lets the subclass
 * export through ExportPayload, returns the export result as JSON and logs off. The endpoint URLs
 * and session token live in instance fields set by Login and used by UploadData, so uploads work
 * only after a successful login.
 */
using System;
using System.Xml;
using Beltabex.WebSocket.MicroareaLoginManager;
using Newtonsoft.Json;
using Beltabex.WebSocket.MicroareaTbServices;
using System.ServiceModel;
using System.Xml.Linq;

namespace Beltabex.WebSocket.Parsers
{
    public abstract class MagoParser : BaseParser
    {
        /// <summary>
        /// Empty until Login reads an EndpointUrl; the token is filled by LoginCompact.
        /// </summary>
        protected string _authenticationEndPoint = "";
        protected string _webServiceEndPoint = "";
        protected string _authenticationToken = "";

        /// <summary>
        /// Namespaces of the customer and invoice documents, used by subclasses to find elements.
        /// </summary>
        protected XNamespace _customerNs = "http://www.microarea.it/Schema/2004/Smart/ERP/CustomersSuppliers/Customers/Standard/DefaultLight.xsd";
        protected XNamespace _invoicesNs = "http://www.microarea.it/Schema/2004/Smart/ERP/Sales/Invoice/Standard/DefaultLight.xsd";

        /// <summary>
        /// Called only after a successful login; its result becomes the JSON message.
        /// </summary>
        protected abstract MagoExportResponse ExportPayload(XmlDocument xmlDocument);

        /// <summary>
        /// Logout runs only when login, export and serialization succeed; if Logout itself throws,
        /// the catch replaces the JSON with its message and marks the response failed.
        /// </summary>
        public override ServiceModel.ParserResponse ParseMessage(XmlDocument xmlDocument)
        {
            var response = new ServiceModel.ParserResponse();
            try
            {
                var result = this.Login(xmlDocument);
                // An empty token fails even when the result code is 0.
                if (string.IsNullOrEmpty(_authenticationToken) || result != 0 /*0=ok*/)
                {
                    throw new Exception($"Error {result} during MagicLink authentication.");
                }
                var exportResponse = ExportPayload(xmlDocument);
                response.Message = JsonConvert.SerializeObject(exportResponse);

                response.Success = true;
                this.Logout();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                response.Exception = ex;
            }
            return response;
        }

        /// <summary>
        /// Each setting comes from the first matching element; a missing one stays null, and a
        /// missing EndpointUrl leaves the endpoints as they were. One trailing slash is removed, so
        /// "srv/Mago/" becomes "srv/Mago/LoginManager/LoginManager.asmx".
        /// </summary>
        private int Login(XmlDocument xmlDocument)
        {
            XmlNodeList endpointElements = xmlDocument.SelectNodes("/Command/EndpointUrl");
            if (endpointElements.Count > 0)
            {
                var endpoint = endpointElements[0].InnerText;
                if (endpoint.EndsWith("/"))
                    endpoint = endpoint.Remove(endpoint.Length - 1);

                _authenticationEndPoint = $"{endpoint}/LoginManager/LoginManager.asmx";
                _webServiceEndPoint = $"{endpoint}/TBServices/TBServices.asmx";
            }

            XmlNodeList companyNameElements = xmlDocument.SelectNodes("/Command/CompanyName");
            string aCompanyName = null;
            if (companyNameElements.Count > 0)
                aCompanyName = companyNameElements[0].InnerText;

            XmlNodeList usernameElements = xmlDocument.SelectNodes("/Command/Username");
            string aUserName = null;
            if (usernameElements.Count > 0)
                aUserName = usernameElements[0].InnerText;

            XmlNodeList passwordElements = xmlDocument.SelectNodes("/Command/Password");
            string aPassword = null;
            if (passwordElements.Count > 0)
                aPassword = passwordElements[0].InnerText;

            XmlNodeList productKeyElements = xmlDocument.SelectNodes("/Command/ProductKey");
            string aProductKey = null;
            if (productKeyElements.Count > 0)
                aProductKey = productKeyElements[0].InnerText;

            using (MicroareaLoginManagerSoapClient ws = new MicroareaLoginManagerSoapClient())
            {
                try
                {
                    ws.Endpoint.Address = new EndpointAddress(_authenticationEndPoint);
                    // aUserName è senza dominio
                    var result = ws.LoginCompact(ref aUserName, ref aCompanyName, aPassword, aProductKey, false, out _authenticationToken);
                    return result;
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends the session named by the token from Login, at the same LoginManager endpoint.
        /// </summary>
        private void Logout()
        {
            using (MicroareaLoginManagerSoapClient ws = new MicroareaLoginManagerSoapClient())
            {
                ws.Endpoint.Address = new EndpointAddress(_authenticationEndPoint);
                ws.LogOff(_authenticationToken);
            }
        }

        /// <summary>
        /// Uploads XML with the session token. On success returns "OK", or the service's XML result
        /// when returnResponse is set; on failure returns the service's result text, and an
        /// exception becomes an "Exception occurred" message instead of propagating.
        /// </summary>
        protected string UploadData(string aXMLData, bool returnResponse = false)
        {
            using (TbServicesSoapClient ws = new TbServicesSoapClient())
            {
                ws.Endpoint.Address = new EndpointAddress(_webServiceEndPoint);
                try
                {
                    var outputResult = ws.SetData(
                        _authenticationToken,
                        aXMLData,
                        DateTime.Now,
                        MicroareaTBServicesTransactionIdentifier.NoIdentifier,
                        false,
                        out string xmlResult);

                    if (outputResult)
                        return returnResponse ? xmlResult : "OK";
                    return xmlResult;
                }
                catch (Exception e)
                {
                    return $"Exception occurred: {e.Message}";
                }
            }
        }

        /// <summary>
        /// Runs a GetData query with the session token from the first page to the end; exceptions
        /// reach the caller.
        /// </summary>
        private ArrayOfString DownloadData(string aXMLData)
        {
            using (TbServicesSoapClient ws = new TbServicesSoapClient())
            {
                ws.Endpoint.Address = new EndpointAddress(_webServiceEndPoint);
                try
                {
                    return ws.GetData(
                        _authenticationToken,
                        aXMLData,
                        DateTime.Now,
                        0,
                        MicroareaTBServicesTransactionIdentifier.NoIdentifier,
                        PagingModes.PA_BeginToEnd,
                        false);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }
    }
}
