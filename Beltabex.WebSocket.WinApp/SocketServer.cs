/*
 * Runs two Fleck WebSocket servers on every IPv4 interface, plain on port 8181 and TLS on port
 * 8185 with the certificate from CertManager, both sharing one connection handler. Each connection
 * gets its parser once, chosen by the request path, plus a ConnectionInfo that sends JSON text
 * back over the same socket. Each incoming text is loaded as XML and handed to that parser. Any
 * exception, including an unknown path or malformed XML, becomes a failure reply, and a null
 * result sends nothing. Start must run before clients can connect, and Dispose copes with servers
 * that were never started.
 */
using Beltabex.WebSocket.Core;
using Beltabex.WebSocket.Parsers;
using Beltabex.WebSocket.Parsers.AxessTMCUSB;
using Beltabex.WebSocket.ServiceModel;
using Fleck;
using System;
using System.Xml;

namespace Beltabex.WebSocket.WinApp
{
    /// <summary>
    /// The ws and wss servers. Each client's path picks its parser; each command gets one reply,
    /// as JSON, unless its service replies later through the connection.
    /// </summary>
    public class SocketServer : IDisposable
    {
        public const string WS_LOCATION = "ws://0.0.0.0:8181";
        public const string WSS_LOCATION = "wss://0.0.0.0:8185";

        private readonly IUtilitiesServiceFactory _utilitiesServiceFactory;
        private WebSocketServer _wsServer;
        private WebSocketServer _wssServer;

        internal event Action<SocketInfo> ClientOpened;
        internal event Action<SocketInfo> ClientClosed;

        public SocketServer(IUtilitiesServiceFactory utilitiesServiceFactory)
        {
            _utilitiesServiceFactory = utilitiesServiceFactory;
        }

        public void Start()
        {
            _wsServer = new WebSocketServer(WS_LOCATION);
            _wssServer = new WebSocketServer(WSS_LOCATION) { Certificate = CertManager.GetCertificate() };
            _wsServer.Start(OnConnection);
            _wssServer.Start(OnConnection);
        }

        public void Dispose()
        {
            _wsServer?.Dispose();
            _wssServer?.Dispose();
        }

        /// <summary>
        /// An unknown path still gets a connection; the null parser makes each of its messages
        /// answer with a NotSupportedException reply instead of the connection being refused.
        /// </summary>
        private IParser CreateParser(string path)
        {
            switch (path)
            {
                case "/Utilities":      return new UtilitiesParser(_utilitiesServiceFactory);
                case "/AxessTMCUSB":    return new AxessTMCUSBParser();
                case "/MagoReceipt":    return new MagoReceiptParser();
                case "/MagoInvoice":    return new MagoInvoiceParser();
                default:                return null;
            }
        }

        private void OnConnection(IWebSocketConnection socket)
        {
            var socketInfo      =   new SocketInfo(socket);
            var connectionInfo  =   new ConnectionInfo(text => socket.Send(text));
            var parser          =   CreateParser(socket.ConnectionInfo.Path);

            socket.OnOpen       =   () => ClientOpened?.Invoke(socketInfo);
            socket.OnClose      =   () =>
            {
                // Disposing raises OnDispose, which lets per-connection resources, such as the
                // card reader worker, be released when the client goes.
                connectionInfo.Dispose();
                ClientClosed?.Invoke(socketInfo);
            };
            socket.OnMessage    =   message =>
            {
                ParserResponse response;
                try
                {
                    if (parser == null)
                        throw new NotSupportedException($"Path '{socket.ConnectionInfo.Path}' not supported.");
                    var xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(message);
                    response = parser.ParseMessage(connectionInfo, xmlDocument);
                }
                catch (Exception ex)
                {
                    response = ParserResponse.ExceptionResponse(ex);
                }
                // A null response means the service answers later through connectionInfo, so
                // nothing is sent now.
                if (response != null)
                    connectionInfo.Send(response);
            };
        }
    }
}
