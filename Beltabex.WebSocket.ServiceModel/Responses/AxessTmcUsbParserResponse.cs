/*
 * Extends ParserResponse with a NumeroTessera string and an Int32 array of values.
 */
using System;

namespace Beltabex.WebSocket.ServiceModel.Responses
{
    public class AxessTmcUsbParserResponse : ParserResponse
    {
        public String NumeroTessera { get; set; }

        public Int32[] Values { get; set; }
    }
}
