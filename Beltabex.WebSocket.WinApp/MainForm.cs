/*
 * Lists the open client connections, adding and removing each SocketInfo as the server raises its
 * open and close events.
 */
using System.Windows.Forms;

namespace Beltabex.WebSocket.WinApp
{
    /// <summary>
    /// Lists the connected clients; starts the servers once the window is up.
    /// </summary>
    internal class MainForm : Form
    {
        private readonly ListBox _clients = new ListBox { Dock = DockStyle.Fill };

        public MainForm(SocketServer server)
        {
            Text = "Beltabex WebSocket";
            Width = 480;
            Height = 320;
            Controls.Add(_clients);

            // BeginInvoke moves each list change onto the UI thread; the servers start on Load, so
            // the window handle that BeginInvoke needs already exists.
            server.ClientOpened += socketInfo => BeginInvoke((MethodInvoker)(() => _clients.Items.Add(socketInfo)));
            server.ClientClosed += socketInfo => BeginInvoke((MethodInvoker)(() => _clients.Items.Remove(socketInfo)));
            Load += (sender, args) => server.Start();
        }
    }
}
