/*
 * Holds an IP address, an integer port kept in PortName, and a message string.
 */
using System;
using System.Net;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class TCPWriteRequest
    {
        public IPAddress IPAddress { get; set; }
        public Int32 PortName { get; set; }
        public String Message { get; set; }
    }
}
