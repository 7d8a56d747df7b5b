/*
 * Turns an XML message received on a connection into a parser response.
 */
using System.Xml;
using Beltabex.WebSocket.ServiceModel;

namespace Beltabex.WebSocket
{
	public interface IParser
	{
		ParserResponse ParseMessage(ConnectionInfo connection, XmlDocument xmlDocument);
	}
}
