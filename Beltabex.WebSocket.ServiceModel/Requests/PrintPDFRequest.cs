/*
 * Holds a PDF print job: a URL or raw bytes, a printer name, bin and options, and a copy count
 * that defaults to 0.
 */
namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class PrintPDFRequest
    {
        public string Url { get; set; }
        public byte[] PDFContent { get; set; }
        public string PrinterName { get; set; }
        public string PrinterBin { get; set; }
        public string PrinterOptions { get; set; }
        public int Copies { get; set; }
    }
}
