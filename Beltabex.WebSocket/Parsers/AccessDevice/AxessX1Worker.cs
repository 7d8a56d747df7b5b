/*
 * Opens an Axess X1/X2 gate by connecting over TCP to port 2000 and writing one
 * semicolon-separated OPEN line, with beep as 1 or 0 and relay time in whole milliseconds; for
 * example, 1.5 seconds gives OPEN;uid;msg;1;1500.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Beltabex.WebSocket.Parsers.AccessDevice
{
    /// <summary>
    /// Axess X1/X2 gates: one command line over TCP.
    /// </summary>
    public class AxessX1Worker : IAccessDeviceWorker
    {
        public const int PORT = 2000;

        public void OpenGate(IPAddress ipAddress, string deviceUID, string message, bool beep, TimeSpan relayTime)
        {
            SendLine(ipAddress, PORT, $"OPEN;{deviceUID};{message};{(beep ? 1 : 0)};{(int)relayTime.TotalMilliseconds}");
        }

        internal static void SendLine(IPAddress ipAddress, int port, string line)
        {
            using (var client = new TcpClient(ipAddress.AddressFamily))
            {
                client.Connect(ipAddress, port);
                using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
                {
                    // Disposing the writer flushes the line; UTF8Encoding(false) writes no
                    // byte-order mark.
                    writer.Write(line + "\r\n");
                }
            }
        }
    }
}
