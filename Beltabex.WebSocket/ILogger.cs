/*
 * Logging contract. Log and LogException take a LogLevel chosen at runtime, while every other
 * method fixes one level. Each method has a variant that also carries an exception.
 */
using System;

namespace Beltabex.WebSocket
{
	public interface ILogger
	{
		/// <summary>
		/// livello selects the LogLevel for this message.
		/// </summary>
		void Log(LogLevel livello, string message);
		void LogException(LogLevel livello, string message, Exception exception);
		void Debug(string message);
		void DebugException(string message, Exception exception);
		void Error(string message);
		void ErrorException(string message, Exception exception);
		void Fatal(string message);
		void FatalException(string message, Exception exception);
		void Info(string message);
		void InfoException(string message, Exception exception);
		void Trace(string message);
		void TraceException(string message, Exception exception);
		void Warn(string message);
		void WarnException(string message, Exception exception);
	}
}
