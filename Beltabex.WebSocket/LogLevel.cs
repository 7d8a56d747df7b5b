/*
 * Log levels. Their implicit values 0 to 5 follow alphabetical order, not severity.
 */
namespace Beltabex.WebSocket
{
	public enum LogLevel
	{
		Debug,
		Error,
		Fatal,
		Info,
		Trace,
		Warn,
	}
}
