/*
 * Sets up NLog-backed logging under the application name, then runs the main window until it
 * closes; the socket servers are disposed when the message loop ends.
 */
using Beltabex.WebSocket.Core;
using Beltabex.WebSocket.Services;
using System;
using System.Windows.Forms;

namespace Beltabex.WebSocket.WinApp
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            LoggerManager.Init("BeltabexWebSocket", new NLogLoggerManager());
            Application.EnableVisualStyles();
            using (var server = new SocketServer(new UtilitiesServiceFactory()))
            {
                Application.Run(new MainForm(server));
            }
        }
    }
}
