/*
 * Describes a PDF signing request: a licence key, confirmation text and button labels next to the
 * EnableConfirm flag, and a sequence of nested Area entries.
 */
using System.Collections.Generic;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class PdfSignatureRequest
    {
        public class Area
        {
            public Area()
            {
                // Starts empty so entries can be added at once; the public setter can still
                // replace it, even with null.
                AdditionalData = new Dictionary<string, string>();
            }

            public string AreaID { get; set; }
            public string Who { get; set; }
            public string Why { get; set; }
            public IDictionary<string, string> AdditionalData { get; set; }
        }

        public string LicenceKey { get; set; }
        public bool EnableConfirm { get; set; }
        public string ConfirmText { get; set; }
        public string ConfirmLabel_Next { get; set; }
        public string ConfirmLabel_Cancel { get; set; }
        public IEnumerable<Area> SignatureAreas { get; set; }
    }
}
