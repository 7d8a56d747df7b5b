/*
 * Connection that can send a parser response and raise an event when it is disposed.
 */
using Beltabex.WebSocket.ServiceModel;

namespace Beltabex.WebSocket
{
	public interface IConnection
	{
		void Send(ParserResponse parserResponse);

		event ConnectionDisposeEventHandler OnDispose;
	}
}
