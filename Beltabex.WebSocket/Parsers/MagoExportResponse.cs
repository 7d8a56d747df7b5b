/*
 * Export result that MagoParser serializes to JSON: success and failure counts plus a log of error
 * messages.
 */
using System.Collections.Generic;

namespace Beltabex.WebSocket.Parsers
{
    public class MagoExportResponse
    {
        public int SuccessCount { get; set; }

        public int FailCount { get; set; }

        public List<string> ExceptionLog { get; set; }

        public MagoExportResponse()
        {
            ExceptionLog = new List<string>();
        }
    }
}
