/*
 * Exports customers and invoices from one command document in two passes. The first pass decrypts
 * each Customer entry, looks it up by external code through a GetData query, adds the existing
 * CustSupp when one is found, uploads it, and maps the external code to the CustSupp read back
 * from the upload result. The second pass decrypts each Invoice, whose SaleDocument CustSupp holds
 * that external code, replaces it with the mapped CustSupp and uploads it. Customers must
 * therefore come first, and an invoice whose customer is missing from the map counts as failed.
 */
using Beltabex.WebSocket.MicroareaTbServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;

namespace Beltabex.WebSocket.Parsers
{
    public class MagoInvoiceParser : MagoParser
    {
        /// <summary>
        /// Relies on the web-service endpoint and authentication token that MagoParser sets during
        /// login before calling it.
        /// </summary>
        protected override MagoExportResponse ExportPayload(XmlDocument xmlDocument)
        {
            var output = new MagoExportResponse();
            try
            {
                // External code mapped to the CustSupp returned by the service for it.
                var customerInfos = new Dictionary<string, string>();

                var encryptedXmlCommands = xmlDocument.SelectNodes("/Command/Customer");
                for (int i = 0; i < encryptedXmlCommands.Count; i++)
                {
                    // Each entry's text is decrypted and then parsed as XML.
                    var clearXml = DeCrypter.Decrypt(encryptedXmlCommands[i].InnerText);

                    string aExternalCode;
                    using (var xmlReader = new System.IO.StringReader(clearXml))
                    {
                        XDocument xdoc = XDocument.Load(xmlReader);
                        // This lookup is outside the per-customer try, so an entry without exactly
                        // one ExternalCode ends the whole export through the outer catch.
                        aExternalCode = xdoc.Descendants(_customerNs + "CustomersSuppliers")
                            .Elements(_customerNs + "ExternalCode")
                            .Single().Value;
                    }

                    // A repeated external code is handled once; later entries with it are skipped.
                    if (!customerInfos.ContainsKey(aExternalCode))
                    {
                        //effettua query per controllare se il cliente è presente con il codice esterno passato e prendi il CustSupp
                        //se non esiste aggiungi la risposta in un dictionary
                        //in ogni caso get o aggiunta al dizionario CustSupp alla risposta associata all'external code anagrafico
                        using (TbServicesSoapClient ws = new TbServicesSoapClient())
                        {
                            ws.Endpoint.Address = new EndpointAddress(_webServiceEndPoint);
                            try
                            {
                                var customerCheckRequest = GetCustomerCheckRequest(aExternalCode);

                                var downloadDataResult = ws.GetData(_authenticationToken, customerCheckRequest, DateTime.Now, 0, MicroareaTBServicesTransactionIdentifier.NoIdentifier, PagingModes.PA_BeginToEnd, false);
                                // Only the first page is used; a null result makes the
                                // StringReader throw into the catch below.
                                string customerResponse = downloadDataResult.FirstOrDefault();

                                using (var xmlReader = new System.IO.StringReader(customerResponse))
                                {
                                    XDocument doc = XDocument.Load(xmlReader);

                                    // Any CustSupp in the answer means the customer already
                                    // exists.
                                    if (doc.Descendants(_customerNs + "CustomersSuppliers").Elements(_customerNs + "CustSupp").Any())
                                    {
                                        using (var clearXmlReader = new System.IO.StringReader(clearXml))
                                        {
                                            // Several matching CustSupp elements make Single
                                            // throw, which the catch below logs.
                                            var custSupp = doc.Descendants(_customerNs + "CustomersSuppliers")
                                                .Elements(_customerNs + "CustSupp")
                                                .Single().Value;
                                            XDocument clearDoc = XDocument.Load(clearXmlReader);
                                            // The existing code is added to the customer's own
                                            // XML, and that XML is what gets uploaded.
                                            var xCustSupp = new XElement(_customerNs + "CustSupp", custSupp);
                                            clearDoc.Descendants(_customerNs + "CustomersSuppliers").Single().Add(xCustSupp);
                                            clearXml = clearDoc.ToString();
                                            // Asked for the XML result instead of "OK" so the
                                            // CustSupp can be read from it below.
                                            customerResponse = UploadData(clearXml, true);
                                        }
                                    }
                                    else
                                    {
                                        customerResponse = UploadData(clearXml, true);
                                    }
                                }

                                // A failed upload returns either the service's result text or an
                                // "Exception occurred" message; the latter is not XML, so loading
                                // it throws into the catch below.
                                using (var xmlReader = new System.IO.StringReader(customerResponse))
                                {
                                    //ottengo il CustSupp della chiamata (già presente in anagrafica o creato)
                                    string custSupp = XDocument.Load(xmlReader).Descendants(_customerNs + "CustomersSuppliers")
                                        .Elements(_customerNs + "CustSupp")
                                        .Single().Value;
                                    // Reached only when the response holds exactly one CustSupp.
                                    // Otherwise the exception below logs and skips this customer,
                                    // and its invoices are counted as failed.
                                    customerInfos.Add(aExternalCode, custSupp);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure for a single customer is logged, and the export goes on.
                                output.ExceptionLog.Add("Exception occurred: " + e.Message);
                            }
                        }
                    }
                }

                encryptedXmlCommands = xmlDocument.SelectNodes("/Command/Invoice");
                for (int i = 0; i < encryptedXmlCommands.Count; i++)
                {
                    //tramite l'external code del cliente del documento di vendita, riassegnare la chiave esterna nel custsupp del documento
                    var clearXml = DeCrypter.Decrypt(encryptedXmlCommands[i].InnerText);
                    var modifiedClearXml = string.Empty;
                    using (var xmlReader = new System.IO.StringReader(clearXml))
                    {
                        XDocument doc = XDocument.Load(xmlReader);
                        // Single throws when the invoice has none or several CustSupp elements,
                        // ending the export through the outer catch.
                        var xCustSupp = doc.Descendants(_invoicesNs + "SaleDocument")
                            .Elements(_invoicesNs + "CustSupp")
                            .Single();
                        // An invoice whose customer was not resolved above is counted as failed,
                        // and the export goes on with the next one.
                        if (!customerInfos.TryGetValue(xCustSupp.Value, out var custSupp))
                        {
                            output.ExceptionLog.Add($"Customer {xCustSupp.Value} not resolved.");
                            output.FailCount++;
                            continue;
                        }
                        xCustSupp.Value = custSupp;//modifica il CustSupp
                        // Serialized after the replacement; this text is what gets uploaded.
                        modifiedClearXml = doc.ToString();
                    }
                    //il CustSupp del documento è pronto
                    string requestResponse = UploadData(modifiedClearXml);

                    // UploadData returns exactly "OK" on success here; any other text is the
                    // failure message.
                    if (requestResponse == "OK")
                        output.SuccessCount++;
                    else
                    {
                        output.ExceptionLog.Add(requestResponse);
                        output.FailCount++;
                    }
                }
            }
            catch (Exception e)
            {
                // Counts made so far are kept; the remaining documents are neither uploaded nor
                // counted.
                output.ExceptionLog.Add("Exception occurred: " + e.Message);
            }
            return output;
        }

        /// <summary>
        /// Builds the GetData query for a customer by external code; the code is escaped, so
        /// "A&amp;B" is sent as "A&amp;amp;B".
        /// </summary>
        private string GetCustomerCheckRequest(string externalCode)
        {
            return @"<?xml version=""1.0""?><maxs:Customers tbNamespace=""Document.ERP.CustomersSuppliers.Documents.Customers"" xTechProfile=""DefaultLight"" xmlns:maxs=""http://www.microarea.it/Schema/2004/Smart/ERP/CustomersSuppliers/Customers/Standard/DefaultLight.xsd""><maxs:Parameters><maxs:DefaultDialog title=""Ricerca campi""><maxs:DefaultGroup title=""Gruppo di ricerca""><maxs:ExternalCode type=""String"">" + System.Security.SecurityElement.Escape(externalCode) + @"</maxs:ExternalCode></maxs:DefaultGroup></maxs:DefaultDialog></maxs:Parameters></maxs:Customers>";
        }
    }
}
