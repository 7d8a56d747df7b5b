/*
 * The four outcomes a signature pad result can report.
 */
namespace Beltabex.WebSocket.Models
{
    public enum SignaturePadResultStatus
    {
        Ok,
        Canceled,
        NoPadConnected,
        Error
    }
}
