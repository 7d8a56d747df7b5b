/*
 * Carries one signature-pad capture outcome: the area ID, its status and the captured image bytes.
 */
namespace Beltabex.WebSocket.Models
{
    public class SignaturePadResult
    {
        public string SignatureAreaID { get; set; }
        public SignaturePadResultStatus Status { get; set; }
        public byte[] ImageData { get; internal set; }
    }
}
