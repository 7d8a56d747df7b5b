/*
 * Signature of the OnDispose event, which passes the disposing connection.
 */
namespace Beltabex.WebSocket
{
	public delegate void ConnectionDisposeEventHandler(IConnection sender, System.EventArgs args);
}
