/*
 * Shared helpers for the tests. A SocketServer built as the program builds its own is started
 * once, on first use. A WebSocket client performs the upgrade by hand over TCP or TLS, a one-shot
 * TCP listener records what a device would receive, and Encrypt applies the encryption the web
 * page uses before documents reach the decrypter. Exchange makes sure the server is running before
 * it connects, sends every message on one connection, then collects the requested number of
 * replies in order.
 */
using Beltabex.WebSocket;
using Beltabex.WebSocket.Core;
using Beltabex.WebSocket.Services;
using Beltabex.WebSocket.WinApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

// The pad's signer, the stand-ins' licences and the servers' ports are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beltabex.Tests
{
    /// <summary>The program's servers, started once as Program starts them, and a client for them.</summary>
    public static class TestProgram
    {
        /// <summary>
        /// Created on the first Exchange and never stopped, so every test class shares one server
        /// on fixed ports; the logger is set up before Start.
        /// </summary>
        private static readonly Lazy<SocketServer> Server = new Lazy<SocketServer>(() =>
        {
            LoggerManager.Init("BeltabexWebSocket.Tests", new NLogLoggerManager());
            var server = new SocketServer(new UtilitiesServiceFactory());
            server.Start();
            return server;
        });

        /// <summary>Sends each message on one connection to the path and returns the replies, in order.</summary>
        public static List<JObject> Exchange(string path, int replies, params string[] messages)
        {
            return Exchange("ws://127.0.0.1:8181", path, replies, messages);
        }

        public static List<JObject> Exchange(string server, string path, int replies, params string[] messages)
        {
            // Reading Value starts the server if no earlier exchange has started it.
            var _ = Server.Value;
            var uri = new Uri(server + path);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                Stream stream = tcp.GetStream();
                // For wss, the TCP stream is wrapped in TLS before the upgrade, so both the
                // handshake and the frames go over it.
                if (uri.Scheme == "wss")
                {
                    // The program's own certificate is self-signed.
                    var ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => true);
                    ssl.AuthenticateAsClient(uri.Host);
                    stream = ssl;
                }
                // The handshake is written by hand with a fixed key; only the 101 status of the
                // answer is checked, not its accept header.
                var upgrade = Encoding.ASCII.GetBytes($"GET {path} HTTP/1.1\r\nHost: {uri.Authority}\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                    "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
                stream.Write(upgrade, 0, upgrade.Length);
                var answer = new StringBuilder();
                // Reads one byte at a time up to the blank line, so no bytes of the first frame
                // are taken with the headers.
                while (!answer.ToString().EndsWith("\r\n\r\n"))
                    answer.Append((char)stream.ReadByte());
                Assert.StartsWith("HTTP/1.1 101", answer.ToString());

                // Opens the stream as the client side of the protocol, with a 30-second
                // keep-alive.
                var client = WebSocketProtocol.CreateFromStream(stream, false, null, TimeSpan.FromSeconds(30));
                var received = new List<JObject>();
                // Each reply must fit in 1 << 20 = 1,048,576 bytes.
                var buffer = new byte[1 << 20];
                // All messages are sent before any reply is read.
                foreach (var message in messages)
                    client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                // One 30-second deadline covers all the replies together; if a reply is missing,
                // ReceiveAsync is cancelled and .Result throws, which fails the test.
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    while (received.Count < replies)
                    {
                        int count = 0;
                        WebSocketReceiveResult result;
                        do
                        {
                            // Fragments are appended at offset count until EndOfMessage, so a
                            // reply split across frames is parsed as a whole.
                            result = client.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token).Result;
                            count += result.Count;
                        } while (!result.EndOfMessage);
                        received.Add(JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count)));
                    }
                }
                client.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
                return received;
            }
        }

        /// <summary>Plays a device on 127.0.0.1: takes one connection and returns what it was sent.</summary>
        public static Task<string> Device(int port, string answer = null)
        {
            // The listener starts before Task.Run returns, so the port is bound before the program
            // tries to connect.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream());
                        // Only the first line received is recorded and returned.
                        var line = reader.ReadLine();
                        if (answer != null)
                        {
                            // For a peer that speaks HTTP, the remaining header lines are skipped
                            // up to the blank line before the answer is written.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            client.GetStream().Write(bytes, 0, bytes.Length);
                        }
                        return line;
                    }
                }
                finally
                {
                    // Stopping in finally frees the port for later tests, even when the accept or
                    // a read throws.
                    listener.Stop();
                }
            });
        }

        /// <summary>Encrypts as the web page does for DeCrypter.</summary>
        public static string Encrypt(string clearText)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                // The key is the SHA-256 hash of the UTF-8 passphrase, 32 bytes, so this is
                // AES-256 in the library's default CBC mode with PKCS7 padding.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("YOUR-DECRYPTER-PASSPHRASE"));
                aes.GenerateIV();
                var clear = Encoding.UTF8.GetBytes(clearText);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(clear, 0, clear.Length);
                // The output is the 16-byte IV followed by the ciphertext; for example, a 10-byte
                // text pads to one 16-byte block, giving 32 bytes, or 44 base64 characters.
                var data = new byte[16 + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, 16);
                return Convert.ToBase64String(data);
            }
        }
    }
}
