using System;
using System.Xml;
using Beltabex.WebSocket.ServiceModel;

namespace Beltabex.WebSocket
{
	/// <summary>
	/// Keeps the connection of the message being parsed and turns any failure into a failure reply.
	/// </summary>
	public abstract class BaseParser : IParser
	{
		protected ConnectionInfo Connection { get; private set; }

		public ParserResponse ParseMessage(ConnectionInfo connection, XmlDocument xmlDocument)
		{
			Connection = connection;
			try
			{
				return ParseMessage(xmlDocument);
			}
			catch (Exception ex)
			{
				return ParserResponse.ExceptionResponse(ex);
			}
		}

		public abstract ParserResponse ParseMessage(XmlDocument xmlDocument);
	}
}
