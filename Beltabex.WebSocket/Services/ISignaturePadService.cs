using Beltabex.WebSocket.Models;
using Beltabex.WebSocket.ServiceModel.Requests;

namespace Beltabex.WebSocket.Services
{
    public delegate void SignatureCompletedEventHandler(ISignaturePadService sender, SignaturePadResult result);

    /// <summary>
    /// A signature pad: OnAccepted follows an accepted confirm screen, OnCompleted ends a capture or
    /// the whole flow.
    /// </summary>
    public interface ISignaturePadService
    {
        event SignatureCompletedEventHandler OnAccepted;
        event SignatureCompletedEventHandler OnCompleted;

        void ShowConfirmCheck(PdfSignatureRequest pdfSignatureRequest);
        void ShowCaptureScreen(PdfSignatureRequest.Area pdfSignatureArea);
    }
}
