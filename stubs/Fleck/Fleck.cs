// STAND-IN for the Fleck WebSocket server library (not served here): the members the program
// calls. It does real WebSocket work: a TcpListener accepts clients (TLS through SslStream when a
// Certificate is set, for wss), the HTTP upgrade is answered here, and the framing is handed on to
// the served package System.Net.WebSockets.WebSocketProtocol.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        string ClientIpAddress { get; }
        string Path { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
    }

    public class WebSocketServer : IDisposable
    {
        private const string ACCEPT_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly Uri _location;
        private TcpListener _listener;

        public WebSocketServer(string location)
        {
            _location = new Uri(location);
        }

        public X509Certificate2 Certificate { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            _listener = new TcpListener(IPAddress.Parse(_location.Host), _location.Port);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Serve(client, config));
                }
            });
        }

        public void Dispose()
        {
            _listener?.Stop();
        }

        private async Task Serve(TcpClient client, Action<IWebSocketConnection> config)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    // A wss location with no Certificate still listens here, and each client then
                    // fails AuthenticateAsServerAsync and is dropped; Fleck's Start instead logs
                    // an error for that case and accepts no clients.
                    if (_location.Scheme == "wss")
                    {
                        var ssl = new SslStream(stream, false);
                        await ssl.AuthenticateAsServerAsync(Certificate);
                        stream = ssl;
                    }

                    var request = ReadHeaders(stream);
                    var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string key = null;
                    foreach (var line in lines)
                    {
                        if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                            key = line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                    var requestLine = lines[0].Split(' ');
                    // Only a handshake that carries Sec-WebSocket-Key is answered here, and any
                    // other request gets 400; Fleck also accepts the older draft-76 handshake,
                    // which uses the Sec-WebSocket-Key1 and Sec-WebSocket-Key2 headers.
                    if (key == null || requestLine.Length < 2)
                    {
                        Write(stream, "HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n");
                        return;
                    }

                    string accept;
                    using (var sha1 = SHA1.Create())
                        accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + ACCEPT_GUID)));
                    Write(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");

                    var webSocket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                    var connection = new Connection(webSocket, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(), requestLine[1]);
                    config(connection);
                    await connection.Run();
                }
                catch (Exception)
                {
                    // A client that fails the handshake is dropped.
                }
            }
        }

        /// <summary>Reads the HTTP request up to its blank line, one byte at a time.</summary>
        private static string ReadHeaders(Stream stream)
        {
            var header = new StringBuilder();
            while (!header.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0 || header.Length > 16384)
                    throw new IOException("Connection closed during the handshake.");
                header.Append((char)b);
            }
            return header.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private class Connection : IWebSocketConnection, IWebSocketConnectionInfo
        {
            private readonly WebSocket _webSocket;
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

            public Connection(WebSocket webSocket, string clientIpAddress, string path)
            {
                _webSocket = webSocket;
                ClientIpAddress = clientIpAddress;
                Path = path;
                OnOpen = () => { };
                OnClose = () => { };
                OnMessage = message => { };
            }

            public Action OnOpen { get; set; }
            public Action OnClose { get; set; }
            public Action<string> OnMessage { get; set; }
            public IWebSocketConnectionInfo ConnectionInfo => this;
            public string ClientIpAddress { get; }
            public string Path { get; }

            public async Task Send(string message)
            {
                await _sendLock.WaitAsync();
                try
                {
                    await _webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            public async Task Run()
            {
                OnOpen();
                var buffer = new byte[8192];
                try
                {
                    while (true)
                    {
                        using (var message = new MemoryStream())
                        {
                            WebSocketReceiveResult result;
                            do
                            {
                                result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                                message.Write(buffer, 0, result.Count);
                            } while (!result.EndOfMessage);

                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                                break;
                            }
                            if (result.MessageType == WebSocketMessageType.Text)
                                OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                        }
                    }
                }
                catch (Exception)
                {
                    // A broken connection ends like a closed one.
                }
                finally
                {
                    OnClose();
                }
            }
        }
    }
}
