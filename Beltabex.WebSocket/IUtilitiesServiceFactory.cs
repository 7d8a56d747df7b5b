/*
 * Creates a utilities service for a connection and its XML document.
 */
using Beltabex.WebSocket.Services;
using System.Xml;

namespace Beltabex.WebSocket
{
	public interface IUtilitiesServiceFactory
	{
		IUtilitiesService CreateService(IConnection connection, XmlDocument xmlDocument);
	}
}
