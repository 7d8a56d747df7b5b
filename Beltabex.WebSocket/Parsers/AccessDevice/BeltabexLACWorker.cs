using System;
using System.Net;

namespace Beltabex.WebSocket.Parsers.AccessDevice
{
    /// <summary>
    /// Beltabex LAC controllers: one command line over TCP, on their own port.
    /// </summary>
    public class BeltabexLACWorker : IAccessDeviceWorker
    {
        public const int PORT = 4000;

        public void OpenGate(IPAddress ipAddress, string deviceUID, string message, bool beep, TimeSpan relayTime)
        {
            AxessX1Worker.SendLine(ipAddress, PORT, $"LAC OPEN UID={deviceUID} RELAY={(int)relayTime.TotalMilliseconds} BEEP={(beep ? 1 : 0)} MSG={message}");
        }
    }
}
