using System;
using System.Net;

namespace Beltabex.WebSocket.Parsers.AccessDevice
{
    /// <summary>
    /// Sends the open command to one family of gates; a device that can't be reached throws.
    /// </summary>
    public interface IAccessDeviceWorker
    {
        void OpenGate(IPAddress ipAddress, string deviceUID, string message, bool beep, TimeSpan relayTime);
    }
}
