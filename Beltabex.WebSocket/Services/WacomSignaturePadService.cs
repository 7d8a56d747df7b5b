/*
 * Drives a signature pad through the Florentis components. ShowConfirmCheck shows a checkbox with
 * Cancel and Next buttons, and WizardClicked records the checkbox, raising OnCompleted with
 * Canceled on Cancel and OnAccepted on Next once the box is ticked. ShowCaptureScreen runs the
 * signature capture on a new thread, renders the signature as PNG bytes and raises OnCompleted
 * with the outcome. Failures are logged and reported through OnCompleted with an Error status,
 * except a refused pad connection, which is reported as NoPadConnected.
 */
using Florentis;
using Beltabex.WebSocket.ServiceModel.Requests;
using Beltabex.WebSocket.Models;
using System;
using System.Threading;
using Beltabex.WebSocket.ServiceModel.Responses;

namespace Beltabex.WebSocket.Services
{
    public class WacomSignaturePadService : ISignaturePadService
    {
        private const string DEFAULT_LICENCEKEY = "YOUR_WACOM_LICENCE_KEY";

        /// <summary>
        /// One control reused for every capture; its Signature is read after each capture.
        /// </summary>
        private readonly SigCtl _sigCtl;

        private const string OBJECTID_CHECK = "CHECK";
        private const string OBJECTID_NEXT = "NEXT";
        private const string OBJECTID_CANCEL = "CANCEL";

        private string _licenseKey;
        private PdfSignatureRequest _pdfSignatureRequest;
        /// <summary>
        /// Set only by checkbox clicks; nothing here resets it between confirmation screens.
        /// </summary>
        private bool _accepted;

        private static ILogger Logger => LoggerManager.GetLogger("WacomSignaturePadService", null);

        public WacomSignaturePadService()
        {
            _sigCtl = new SigCtl();
        }

        public event SignatureCompletedEventHandler OnAccepted;
        public event SignatureCompletedEventHandler OnCompleted;

        public string LicenseKey
        {
            // Falls back to the built-in key when no key or an empty one was set.
            get { return string.IsNullOrEmpty(_licenseKey) ? DEFAULT_LICENCEKEY : _licenseKey; }
            set { _licenseKey = value; }
        }

        /// <summary>
        /// Logs the error and reports an Error result; with no OnCompleted listener only the log
        /// remains.
        /// </summary>
        private void ExitWithException(string errorMessage, Exception ex)
        {
            Logger.ErrorException(errorMessage, ex);
            SignaturePadResult result = new SignaturePadResult()
            {
                Status = SignaturePadResultStatus.Error
            };
            if (OnCompleted != null)
                OnCompleted(this, result);

        }

        /// <summary>
        /// Builds and shows the confirmation screen and returns; choices arrive later through
        /// WizardClicked.
        /// </summary>
        public void ShowConfirmCheck(PdfSignatureRequest pdfSignatureRequest)
        {
            WizCtl WacomWiz = null;
            try
            {
                _pdfSignatureRequest = pdfSignatureRequest;
                // Create an instance of WacomWiz - interface into the wizard control
                WacomWiz = new WizCtl();
                WacomWiz.Licence = LicenseKey;
                WacomWiz.PadConnect();

                // The callback carries no handler while the screen is built; WizardClicked is
                // attached only after every object is on it.
                WizardCallback callback = new WizardCallback();
                callback.EventHandler = null;
                WacomWiz.SetEventHandler(callback);

                WacomWiz.Reset();
                WacomWiz.Font.Size = 18;
                WacomWiz.AddObject(ObjectType.ObjectCheckbox, OBJECTID_CHECK, "centre", "middle", pdfSignatureRequest.ConfirmText, 2);
                // Each button is two fifths of the pad width wide and a third of that high: an
                // 800-pixel-wide pad gives 320 by 106.
                int btnWidth = (WacomWiz.PadWidth / 5) * 2;
                int btnHeight = btnWidth / 3;
                ObjectOptions opt = new ObjectOptions();
                opt.SetProperty("Height", btnHeight);
                opt.SetProperty("Width", btnWidth);

                WacomWiz.Font.Size = 24;
                WacomWiz.AddObject(ObjectType.ObjectButton, OBJECTID_CANCEL, "left", "bottom", pdfSignatureRequest.ConfirmLabel_Cancel, opt);
                WacomWiz.AddObject(ObjectType.ObjectButton, OBJECTID_NEXT, "right", "bottom", pdfSignatureRequest.ConfirmLabel_Next, opt);



                callback.EventHandler = WizardClicked;
                WacomWiz.SetEventHandler(callback);

                // Standard display
                WacomWiz.Display();
            }
            catch (Exception ex)
            {
                // Remove current objects
                if (ex is UnauthorizedAccessException)
                {
                    SignaturePadResult result = new SignaturePadResult()
                    {
                        Status = SignaturePadResultStatus.NoPadConnected
                    };
                    if (OnCompleted != null)
                        OnCompleted(this, result);
                }
                else
                {
                    // The pad is cleared and released on a best-effort basis. A second failure
                    // here is swallowed so the original exception is still logged and reported.
                    try
                    {
                        if (WacomWiz != null)
                            WacomWiz.Reset();

                        if (WacomWiz != null)
                            WacomWiz.Display();

                        if (WacomWiz != null)
                            WacomWiz.PadDisconnect();
                    }
                    catch
                    {
                    }
                    ExitWithException("Errore visualizzazione casella di conferma", ex);
                }
            }

        }

        /// <summary>
        /// The id is the object name given in ShowConfirmCheck; the checkbox counts as ticked only
        /// when type is the integer 2.
        /// </summary>
        private void WizardClicked(object ctl, object id, object type)
        {
            WizCtl aWacomWiz = (WizCtl)ctl;

            switch ((string)id)
            {
                case OBJECTID_CHECK:
                    _accepted = type is int && ((int)type == 2);
                    break;
                case OBJECTID_CANCEL:
                    // The screen is cleared and the pad released before the event is raised, so
                    // the pad is blank and free whatever the listener does next.
                    aWacomWiz.Reset();
                    aWacomWiz.Display();
                    aWacomWiz.PadDisconnect();

                    if (OnCompleted != null)
                        OnCompleted(this, new SignaturePadResult() { Status = SignaturePadResultStatus.Canceled });

                    break;
                case OBJECTID_NEXT:
                    // Stop here if OK button wasn't clicked
                    if (_accepted)
                    {
                        aWacomWiz.Reset();
                        aWacomWiz.Display();
                        aWacomWiz.PadDisconnect();

                        if (OnAccepted != null)
                            OnAccepted(this, new SignaturePadResult() { Status = SignaturePadResultStatus.Ok });
                    }
                    break;
            }

        }

        /// <summary>
        /// Returns at once; OnCompleted is raised later on the new thread, so listeners run off the
        /// caller's thread.
        /// </summary>
        public void ShowCaptureScreen(PdfSignatureRequest.Area pdfSignatureArea)
        {
            Thread th = new Thread(new ParameterizedThreadStart(DoShowCaptureScreen));
            th.Start(pdfSignatureArea);
        }

        private void DoShowCaptureScreen(object parameterObject)
        {
            PdfSignatureRequest.Area aPdfSignatureArea = (PdfSignatureRequest.Area)parameterObject;
            try
            {
                DynamicCapture aDynCapture = new DynamicCapture();
                _sigCtl.Licence = LicenseKey;
                // Who and why from the request area are passed to the capture.
                DynamicCaptureResult aResult = aDynCapture.Capture(_sigCtl, aPdfSignatureArea.Who, aPdfSignatureArea.Why, null, Type.Missing);
                SignaturePadResult apadResult = new SignaturePadResult()
                {
                    SignatureAreaID = aPdfSignatureArea.AreaID
                };

                // Unlisted capture outcomes count as Error.
                switch (aResult)
                {
                    case DynamicCaptureResult.DynCaptOK:
                        // creazione bitmap


                        // Create an instance of Signature, casting the Signature property of SigCtl to a SigObj type.
                        SigObj aSigObj = (SigObj)_sigCtl.Signature;
                        // The area id goes into the signature's data under a fixed key; an
                        // AdditionalData pair with that key overwrites it.
                        aSigObj["BeltabexSignatureAreaID"] = aPdfSignatureArea.AreaID;
                        foreach (var aKeyValuePair in aPdfSignatureArea.AdditionalData)
                        {
                            aSigObj[aKeyValuePair.Key] = aKeyValuePair.Value;
                        }


                        try
                        {
                            // A negative size is passed for both dimensions of the red-on-white
                            // PNG. The binary output flag makes the call return the image bytes
                            // instead of writing a file.
                            byte[] imageData = aSigObj.RenderBitmap(string.Empty, -300, -300, "image/png", 0.5f, 0xFF0000, 0xFFFFFF, 10f, 10f, RBFlags.RenderOutputBinary | RBFlags.RenderColor32BPP | RBFlags.RenderEncodeData) as byte[];
                            // Ok is set only after the bitmap has rendered.
                            apadResult.Status = SignaturePadResultStatus.Ok;
                            apadResult.ImageData = imageData;
                        }
                        catch
                        {
                            // A rendering failure is reported as Error without logging.
                            apadResult.Status = SignaturePadResultStatus.Error;
                        }
                        break;
                    case DynamicCaptureResult.DynCaptCancel:
                        apadResult.Status = SignaturePadResultStatus.Canceled;
                        break;
                    // A licensing failure is reported as NoPadConnected.
                    case DynamicCaptureResult.DynCaptNotLicensed:
                        apadResult.Status = SignaturePadResultStatus.NoPadConnected;
                        break;
                    default:
                        apadResult.Status = SignaturePadResultStatus.Error;
                        break;
                }
                // Every status chosen above, including Canceled and Error, is reported here.
                if (OnCompleted != null)
                    OnCompleted(this, apadResult);

            }
            catch (Exception ex)
            {
                // Covers capture, signature data and OnCompleted listeners alike, so an exception
                // thrown by a listener is also reported through OnCompleted as Error.
                ExitWithException("Errore durante la firma su tavoletta", ex);
            }
        }


    }
}
