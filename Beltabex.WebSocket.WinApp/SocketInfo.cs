/*
 * Wraps a Fleck WebSocket connection so that its text form shows the client IP address and the
 * requested path.
 */
using Fleck;

namespace Beltabex.WebSocket.WinApp
{
    internal class SocketInfo
    {
        private IWebSocketConnection _socket;

        public SocketInfo(IWebSocketConnection socket)
        {
            _socket = socket;
        }

        public IWebSocketConnection Socket => _socket;

        public override string ToString()
        {
            // Drops the path's first character, so "/abc" shows as "abc".
            return _socket.ConnectionInfo.ClientIpAddress + " - " + _socket.ConnectionInfo.Path.Substring(1);
        }
    }
}
