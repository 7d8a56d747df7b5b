/*
 * Bundles command strings with connection settings. Mode, which defaults to Serial, picks either
 * the serial port name and baud rate or the Ethernet address and port.
 */
using System.Collections.Generic;
using System.Net;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public enum ECRCustomRequestMode
    {
        Serial,
        Ethernet
    }
    public class ECRCustomRequest
    {
        public ECRCustomRequestMode Mode { get; set; }
        public string SerialPortName { get; set; }
        public int SerialBaudRate { get; set; }
        public IPAddress EthernetIPAddress { get; set; }
        public int EthernetPort { get; set; }
        public IEnumerable<string> Commands { get; set; }
    }
}
