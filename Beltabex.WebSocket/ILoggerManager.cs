/*
 * Returns a logger for an application name and logger name, with extra data attached.
 */
using System.Collections.Generic;

namespace Beltabex.WebSocket
{
	public interface ILoggerManager
	{
		ILogger GetLogger(string applicationName, string loggerName, Dictionary<string, object> additionalData);
	}
}
