/*
 * Builds an IUtilitiesService chosen by the Service child of /Command. AccessDeviceOpen reads
 * typed child values directly, while PdfSignature and ZucchettiDriver deserialize the JSON held in
 * the Request child and are given the connection to answer through. An unknown name gives null,
 * which UtilitiesParser turns into a not-supported reply.
 */
using Beltabex.WebSocket.ServiceModel.Requests;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace Beltabex.WebSocket.Services
{
    /// <summary>
    /// Builds the service named by /Command/Service; null for a name it doesn't know.
    /// AccessDeviceOpen is read from the command's children, the others from the JSON in Request.
    /// </summary>
    public class UtilitiesServiceFactory : IUtilitiesServiceFactory
    {
        public IUtilitiesService CreateService(IConnection connection, XmlDocument xmlDocument)
        {
            var command = xmlDocument.SelectSingleNode("/Command");

            switch (command.GetString("Service"))
            {
                case "AccessDeviceOpen":
                    // RelayTime is read in milliseconds; for example, 1500 gives a 1.5-second
                    // relay.
                    return new AccessDeviceOpenService(new AccessDeviceOpenRequest
                    {
                        IPAddress   =   command.GetIPAddress("IPAddress"),
                        DeviceUID   =   command.GetString("DeviceUID"),
                        Message     =   command.GetString("Message"),
                        Beep        =   command.GetBoolean("Beep"),
                        Model       =   command.GetString("Model"),
                        RelayTime   =   TimeSpan.FromMilliseconds(command.GetInt32("RelayTime"))
                    });
                case "PdfSignature":
                    var pdfSignatureRequest =   JsonConvert.DeserializeObject<PdfSignatureRequest>(command.GetString("Request"));
                    // The pad takes its licence key from the request, so each PdfSignature command
                    // builds a new pad service.
                    var signaturePad        =   new WacomSignaturePadService { LicenseKey = pdfSignatureRequest.LicenceKey };
                    return new PDFSignatureService(connection, signaturePad, pdfSignatureRequest);
                case "ZucchettiDriver":
                    return new ZucchettiDriverService(connection, JsonConvert.DeserializeObject<ZucchettiDriverRequest>(command.GetString("Request")));
                default:
                    return null;
            }
        }
    }
}
