/*
 * Decrypts each Command/Receipt entry and uploads it, counting a receipt as successful only when
 * UploadData returns "OK" and logging any other returned text as its failure.
 */
using Beltabex.WebSocket.MicroareaTbServices;
using System;
using System.ServiceModel;
using System.Xml;

namespace Beltabex.WebSocket.Parsers
{
    public class MagoReceiptParser : MagoParser
    {
        protected override MagoExportResponse ExportPayload(XmlDocument xmlDocument)
        {
            var output = new MagoExportResponse();
            try
            {
                var encryptedXmlCommands = xmlDocument.SelectNodes("/Command/Receipt");
                for (int i = 0; i < encryptedXmlCommands.Count; i++)
                {
                    var clearXml = DeCrypter.Decrypt(encryptedXmlCommands[i].InnerText);

                    //receipt, se errore lo ritorno indietro come xmloutput
                    string requestResponse = UploadData(clearXml);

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
                // An exception stops the loop; receipts already counted keep their counts, and the
                // rest are neither uploaded nor counted.
                output.ExceptionLog.Add($"Exception occurred: {e.Message}");
            }
            return output;
        }
    }
}
