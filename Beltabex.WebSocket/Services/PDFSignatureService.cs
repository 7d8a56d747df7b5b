/*
 * Drives a capture of several signature areas on a signature pad and reports the outcome to the
 * client asynchronously. Run loads a queue with the request's areas and either shows a
 * confirmation screen first or goes straight to the first area. It returns null, because the
 * answer is sent later over the connection. The pad's OnAccepted event starts area capture. Each
 * OnCompleted event with Ok status stores the image and shows the next area, until the queue
 * empties and a Signed response with the collected signatures is sent. Any other status ends the
 * sequence with a Canceled, NoPadConnected or ErrorSigning response.
 */
using Beltabex.WebSocket.ServiceModel;
using Beltabex.WebSocket.ServiceModel.Requests;
using Beltabex.WebSocket.ServiceModel.Responses;
using System.Collections.Generic;

namespace Beltabex.WebSocket.Services
{
    public class PDFSignatureService : BaseUtilitiesServiceWithConnection
    {
        private readonly ISignaturePadService _signaturePadService;
        private readonly PdfSignatureRequest _pdfSignatureRequest;

        /// <summary>
        /// Both collections are created by Run, and the event handlers use them, so Run must be
        /// called before the pad raises any event.
        /// </summary>
        private Queue<PdfSignatureRequest.Area> signatureAreaQueue;
        private List<PdfSignatureResponse.Signature> signatureData;

        static ILogger Logger
        {
            get
            {
                return LoggerManager.GetLogger(nameof(PDFSignatureService));
            }
        }

        public PDFSignatureService(IConnection connection, ISignaturePadService signaturePadService, PdfSignatureRequest pdfSignatureRequest) : base(connection)
        {
            _signaturePadService    =   signaturePadService;
            _pdfSignatureRequest    =   pdfSignatureRequest;
        
            // These subscriptions are what advance the sequence. Without them, Run would show only
            // the first screen and nothing would follow.
            _signaturePadService.OnCompleted            +=  _signaturePadService_OnCompleted;
            _signaturePadService.OnAccepted             +=  _signaturePadService_OnAccepted;
        }

        public override ParserResponse Run()
        {
            signatureAreaQueue  =   new Queue<PdfSignatureRequest.Area>(_pdfSignatureRequest.SignatureAreas);
            signatureData       =   new List<PdfSignatureResponse.Signature>();

            if(_pdfSignatureRequest.EnableConfirm)
            {
                // Visualizza la conferma di sign e successivamente tutte le aree
                _signaturePadService.ShowConfirmCheck(_pdfSignatureRequest);
            }
            else
            {
                // Visualizzazione le aree senza conferma
                GetNextSignature();
            }

            // Null means no immediate reply. The real response goes through SendMessageToClient
            // when the sequence ends.
            return null;
        }

        // Signature Request/Controllo visualizzato e utente ha accettato la richiesta di firma
        private void _signaturePadService_OnAccepted(ISignaturePadService sender, Models.SignaturePadResult result)
        {
            // Visualizzazione delle aree di firma
            GetNextSignature();
        }

        /// <summary>
        /// Shows one area at a time. Example with areas A and B: the first call shows A,
        /// OnCompleted for A shows B, and OnCompleted for B finds the queue empty and sends Signed
        /// with both images. With no areas and no confirmation, Run sends Signed with an empty list
        /// at once.
        /// </summary>
        private void GetNextSignature()
        {
            if(signatureAreaQueue.Count > 0)
            {
                _signaturePadService.ShowCaptureScreen(signatureAreaQueue.Dequeue());
            }else
            {
                // Fine delle aree di firma
                SendMessageToClient(new PdfSignatureResponse
                {
                    Success             =   true,
                    Status              =   PdfSignatureResponseStatus.Signed,
                    SignaturesData      =   signatureData
                });
            }
        }

        private void _signaturePadService_OnCompleted(ISignaturePadService sender, Models.SignaturePadResult result)
        {
            if(result.Status == Models.SignaturePadResultStatus.Ok)
            {
                signatureData.Add(new PdfSignatureResponse.Signature
                {
                    AreaID  =   result.SignatureAreaID,
                    Data    =   result.ImageData
                });

                GetNextSignature();
            }
            else
            {
                // Success is not set here, and no signatures are included, not even those already
                // captured for earlier areas.
                PdfSignatureResponse response       =   new PdfSignatureResponse();

                switch(result.Status)
                {
                    case Models.SignaturePadResultStatus.Canceled:
                        response.Status     =   PdfSignatureResponseStatus.Canceled;
                        break;
                    case Models.SignaturePadResultStatus.NoPadConnected:
                        response.Status     =   PdfSignatureResponseStatus.NoPadConnected;
                        break;
                    // Any status other than Ok, Canceled or NoPadConnected is reported as
                    // ErrorSigning.
                    default:
                        response.Status     =   PdfSignatureResponseStatus.ErrorSigning;
                        break;
                }

                SendMessageToClient(response);
            }
        }
    }
}
