using System;
using Beltabex.WebSocket.ServiceModel;
using Newtonsoft.Json;

namespace Beltabex.WebSocket
{
	/// <summary>
	/// One client link. Send writes the reply to the client as JSON; disposing raises OnDispose.
	/// </summary>
	public class ConnectionInfo : IConnection, IDisposable
	{
		private readonly Action<string> _sendText;

		public ConnectionInfo(Action<string> sendText)
		{
			_sendText = sendText;
		}

		public event ConnectionDisposeEventHandler OnDispose;

		public void Send(ParserResponse parserResponse)
		{
			_sendText(JsonConvert.SerializeObject(parserResponse));
		}

		public void Dispose()
		{
			OnDispose?.Invoke(this, EventArgs.Empty);
		}
	}
}
