using System;
using System.Net;

namespace Beltabex.WebSocket.Parsers.AccessDevice
{
    /// <summary>
    /// Ivrea web, NFC and 125 kHz readers: the open command is an HTTP GET to the device's web
    /// server; a reply other than 2xx throws.
    /// </summary>
    public class IvreaWebWorker : IAccessDeviceWorker
    {
        public const int PORT = 80;

        public void OpenGate(IPAddress ipAddress, string deviceUID, string message, bool beep, TimeSpan relayTime)
        {
            var url = $"http://{ipAddress}:{PORT}/open?uid={Uri.EscapeDataString(deviceUID ?? "")}&message={Uri.EscapeDataString(message ?? "")}&beep={(beep ? 1 : 0)}&relay={(int)relayTime.TotalMilliseconds}";
            using (var client = new WebClient())
            {
                client.DownloadString(url);
            }
        }
    }
}
