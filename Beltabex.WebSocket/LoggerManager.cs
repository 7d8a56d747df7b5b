using System.Collections.Generic;

namespace Beltabex.WebSocket
{
	/// <summary>
	/// Hands out loggers of the manager given to Init, tagged with the application's name.
	/// </summary>
	public static class LoggerManager
	{
		private static string _applicationName;
		private static ILoggerManager _loggerManager;

		public static void Init(string applicationName, ILoggerManager loggerManager)
		{
			_applicationName = applicationName;
			_loggerManager = loggerManager;
		}

		public static ILogger GetLogger(string loggerName)
		{
			return GetLogger(loggerName, null);
		}

		public static ILogger GetLogger(string loggerName, Dictionary<string, object> additionalData)
		{
			return _loggerManager.GetLogger(_applicationName, loggerName, additionalData);
		}
	}
}
