/*
 * Holds inputs for opening an access device: its IP address and UID, a message, a beep flag, a
 * model and a relay duration.
 */
using System;
using System.Net;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class AccessDeviceOpenRequest
    {
        public IPAddress IPAddress { get; set; }
        public String DeviceUID { get; set; }
        public String Message { get; set; }
        public Boolean Beep { get; set; }
        public String Model { get; set; }
        public TimeSpan RelayTime { get; set; }
    }
}
