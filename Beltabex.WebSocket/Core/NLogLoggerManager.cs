/*
 * Adapts NLog to the program's ILoggerManager and ILogger. GetLogger takes the named NLog logger,
 * attaches ApplicationName and each additionalData entry as properties, and wraps the result in
 * NLogLogger, whose level-named methods all lead to one NLog Log call.
 */
using System;
using System.Collections.Generic;

namespace Beltabex.WebSocket.Core
{
	/// <summary>
	/// ILoggerManager over NLog: each logger carries the application name and the extra data as
	/// event properties.
	/// </summary>
	public class NLogLoggerManager : ILoggerManager
	{
		public ILogger GetLogger(string applicationName, string loggerName, Dictionary<string, object> additionalData)
		{
			// WithProperty returns a new logger rather than changing the shared named one, so the
			// result is reassigned at each step; an additionalData key named ApplicationName
			// replaces the application name.
			var logger = NLog.LogManager.GetLogger(loggerName).WithProperty("ApplicationName", applicationName);
			if (additionalData != null)
			{
				foreach (var item in additionalData)
					logger = logger.WithProperty(item.Key, item.Value);
			}
			return new NLogLogger(logger);
		}

		private class NLogLogger : ILogger
		{
			private readonly NLog.Logger _logger;

			public NLogLogger(NLog.Logger logger)
			{
				_logger = logger;
			}

			public void Log(LogLevel livello, string message) => LogException(livello, message, null);
			/// <summary>
			/// The level is mapped by its name, so each LogLevel value passed must be named as an
			/// NLog level is (Trace, Debug, Info, Warn, Error, Fatal); FromString throws for any
			/// other name.
			/// </summary>
			public void LogException(LogLevel livello, string message, Exception exception) => _logger.Log(NLog.LogLevel.FromString(livello.ToString()), exception, message);
			public void Debug(string message) => Log(LogLevel.Debug, message);
			public void DebugException(string message, Exception exception) => LogException(LogLevel.Debug, message, exception);
			public void Error(string message) => Log(LogLevel.Error, message);
			public void ErrorException(string message, Exception exception) => LogException(LogLevel.Error, message, exception);
			public void Fatal(string message) => Log(LogLevel.Fatal, message);
			public void FatalException(string message, Exception exception) => LogException(LogLevel.Fatal, message, exception);
			public void Info(string message) => Log(LogLevel.Info, message);
			public void InfoException(string message, Exception exception) => LogException(LogLevel.Info, message, exception);
			public void Trace(string message) => Log(LogLevel.Trace, message);
			public void TraceException(string message, Exception exception) => LogException(LogLevel.Trace, message, exception);
			public void Warn(string message) => Log(LogLevel.Warn, message);
			public void WarnException(string message, Exception exception) => LogException(LogLevel.Warn, message, exception);
		}
	}
}
