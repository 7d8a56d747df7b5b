/*
 * Extends ParserResponse with a Status and a sequence of nested Signature entries, each pairing an
 * AreaID with raw bytes.
 */
using System.Collections.Generic;

namespace Beltabex.WebSocket.ServiceModel.Responses
{
    public class PdfSignatureResponse:ParserResponse
    {
        public class Signature
        {
            public string AreaID { get; set; }
            public byte[] Data { get; set; }

        }

        public IEnumerable<Signature> SignaturesData { get; set; }
        public PdfSignatureResponseStatus Status { get; set; }
    }

    /// <summary>
    /// Signed is member 0, so a Status that is never set reads as Signed.
    /// </summary>
    public enum PdfSignatureResponseStatus
    {
        Signed,
        Canceled,
        NoPadConnected,
        ErrorSigning,
        ErrorSavingPdf
    }
}
