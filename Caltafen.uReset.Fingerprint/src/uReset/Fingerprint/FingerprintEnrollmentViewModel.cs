/*
 * Two paths lead into one enrollment routine: a camera scan started by ScanQrCodeCommand, and link
 * data handed in ahead of time, which OnLoad picks up and runs on the main thread. The routine
 * calls the server's actions in order through IWebApiClient and uses each answer to decide whether
 * to go on. It reports progress in InformationText and failures in ErrorMessage. IsWorking is the
 * shared state that blocks a second enrollment and, together with the hardware check, drives
 * CanScan. ThrowForWebException turns web errors into app exceptions, and the routine's catch
 * blocks turn those into messages.
 */
namespace Caltafen.uReset.Fingerprint
{
    using System;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Caltafen.Fingerprint.Models;
    using Caltafen.uReset.Mobile.Services;
    using Caltafen.uReset.Mobile.Services.Interface;

    /// <summary>
    /// View model for enrolling the device: reads the enrollment QR-code or link, makes the key
    /// pair, signs the server's data with the fingerprint and sends the public key.
    /// </summary>
    public class FingerprintEnrollmentViewModel : ViewModelBase<FingerprintSettings>
    {
        private readonly IQrCodeScanner _qrCodeScanner;
        private readonly IKeyPairGenerator _keyPairGenerator;
        private readonly ISignatureCreator _signatureCreator;
        private readonly IWebApiClient _webApiClient;
        private readonly IApplicationCloser _applicationCloser;
        private readonly IFingerprintHardwareChecker _fingerprintHardwareChecker;
        private readonly IPushNotificationProvider _pushNotificationProvider;

        private string _errorMessage;
        private string _informationText;
        /// <summary>
        /// Set true only in Enroll; cleared in its finally block and in ThrowForWebException before
        /// an SSL error. OnLoad and Enroll return early while it is true.
        /// </summary>
        private bool _isWorking;
        /// <summary>
        /// Starts false, so CanScan stays false until OnLoad has run the hardware check.
        /// </summary>
        private bool _isEnrollmentPossible;

        /// <summary>
        /// Link data waiting for the next OnLoad, which starts its enrollment once.
        /// </summary>
        private ParameterizedEnrollmentInformation _parameterizedEnrollInfo;

        public FingerprintEnrollmentViewModel(MobileApplicationServices<FingerprintSettings> services, FingerprintSettings data,
            IQrCodeScanner qrCodeScanner, IKeyPairGenerator keyPairGenerator, ISignatureCreator signatureCreator,
            IWebApiClient webApiClient, IApplicationCloser applicationCloser,
            IFingerprintHardwareChecker fingerprintHardwareChecker, IPushNotificationProvider pushNotificationProvider)
            : base(services, data)
        {
            this._qrCodeScanner = qrCodeScanner;
            this._keyPairGenerator = keyPairGenerator;
            this._signatureCreator = signatureCreator;
            this._webApiClient = webApiClient;
            this._applicationCloser = applicationCloser;
            this._fingerprintHardwareChecker = fingerprintHardwareChecker;
            this._pushNotificationProvider = pushNotificationProvider;
            this.ScanQrCodeCommand = new AsyncRelayCommand(this.ScanQrCode);
            this.InformationToolbarCommand = new AsyncRelayCommand(this.InformationToolbar);
        }

        public ICommand ScanQrCodeCommand { get; }

        public ICommand InformationToolbarCommand { get; }

        /// <summary>
        /// The SVG paths below are embedded resource names, looked up in the assembly that holds
        /// App.
        /// </summary>
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public string LogoSvgPath => "Caltafen.uReset.Fingerprint.Images.FingerprintLogo.svg";

        public string InformationSvgPath => "Caltafen.uReset.Fingerprint.Images.information.svg";

        public string LazorSvgPath => "Caltafen.uReset.Fingerprint.Images.lazor.svg";

        public string ScanQrCodeText => "Scan QR-code";

        /// <summary>
        /// True from the OnLoad that starts an enrollment from link data until that enrollment
        /// ends.
        /// </summary>
        public bool StartedWithParameterizedEnrollInfo { get; private set; }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            private set
            {
                if (value == this._errorMessage)
                {
                    return;
                }

                this._errorMessage = value;
                OnPropertyChanged(nameof(this.ErrorMessage));
                // ShowErrorMessage has no field of its own, so bindings learn of its change only
                // through this second notice.
                OnPropertyChanged(nameof(this.ShowErrorMessage));
            }
        }

        public bool ShowErrorMessage => !string.IsNullOrEmpty(this.ErrorMessage);

        public string InformationText
        {
            get
            {
                return this._informationText;
            }

            private set
            {
                if (value != this._informationText)
                {
                    this._informationText = value;
                    OnPropertyChanged(nameof(this.InformationText));
                }
            }
        }

        public bool IsWorking
        {
            get
            {
                return this._isWorking;
            }

            private set
            {
                if (this._isWorking != value)
                {
                    this._isWorking = value;
                    OnPropertyChanged(nameof(this.IsWorking));
                    // CanScan is derived from IsWorking, so its notice is raised here too;
                    // IsEnrollmentPossible does the same.
                    OnPropertyChanged(nameof(this.CanScan));
                }
            }
        }

        /// <summary>
        /// False when the device has no fingerprint hardware.
        /// </summary>
        public bool IsEnrollmentPossible
        {
            get
            {
                return this._isEnrollmentPossible;
            }

            private set
            {
                if (this._isEnrollmentPossible != value)
                {
                    this._isEnrollmentPossible = value;
                    OnPropertyChanged(nameof(this.IsEnrollmentPossible));
                    OnPropertyChanged(nameof(this.CanScan));
                }
            }
        }

        /// <summary>
        /// Example: hardware present and idle gives true; Enroll sets IsWorking, which turns it
        /// false until Enroll's finally block.
        /// </summary>
        public bool CanScan => this.IsEnrollmentPossible && !this.IsWorking;

        /// <summary>
        /// Only records the link data; the next OnLoad starts its enrollment.
        /// </summary>
        public void SetParameterizedEnrollmentInformation(ParameterizedEnrollmentInformation parameterizedEnrollInfo)
        {
            Tracer.Instance.LogMessage("Set the parameterized enrollment info");
            // A second call before OnLoad replaces the waiting data, so only the last link is
            // enrolled.
            this._parameterizedEnrollInfo = parameterizedEnrollInfo;
        }

        /// <summary>
        /// Shows what the hardware allows and starts the enrollment of waiting link data.
        /// </summary>
        public override void OnLoad()
        {
            Tracer.Instance.LogMessage("OnLoad for enrollment VM");
            base.OnLoad();

            // While an enrollment runs, OnLoad changes nothing: the progress text stays, and
            // waiting link data is left for a later OnLoad.
            if (this.IsWorking)
            {
                return;
            }

            this.ErrorMessage = string.Empty;
            // Read before the availability check; when not empty it replaces the default text in
            // both branches.
            var additionalInformation = this._fingerprintHardwareChecker.AdditionalInformation();
            this.IsEnrollmentPossible = this._fingerprintHardwareChecker.IsFingerprintHardwareAvailable();
            if (!this.IsEnrollmentPossible)
            {
                this.InformationText = string.IsNullOrEmpty(additionalInformation) ? "No fingerprint reader was found on this device." : additionalInformation;
                return;
            }

            // Order of choice: hardware information, then the enrolled hint, then the scan prompt.
            // A null Settings counts as not enrolled because of the == true test.
            this.InformationText = !string.IsNullOrEmpty(additionalInformation) ? additionalInformation
                : this.Settings?.IsEnrolled() == true ? "This device is enrolled. Scan a new QR-code to enroll it again."
                : "Scan the QR-code from uReset to enroll this device.";

            // Copied to a local and the field cleared before the enrollment starts, so a later
            // OnLoad cannot enroll the same link data twice.
            var parameterizedEnrollInfo = this._parameterizedEnrollInfo;
            if (parameterizedEnrollInfo == null)
            {
                return;
            }

            this._parameterizedEnrollInfo = null;
            // Set before the enrollment is queued; the finally block of
            // EnrollFromParameterizedInformation sets it back to false.
            this.StartedWithParameterizedEnrollInfo = true;
            // Runs the enrollment on the main thread without OnLoad waiting for it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await this.EnrollFromParameterizedInformation(parameterizedEnrollInfo));
        }

        /// <summary>
        /// The enrollment page goes on running while it is away, so only the error is cleared.
        /// </summary>
        public void OnDisapearing()
        {
            Tracer.Instance.LogMessage("Enrollment VM OnDisapearing");
            this.ErrorMessage = string.Empty;
        }

        private async Task InformationToolbar()
        {
            await this.Navigation.Navigate(ViewType.FingerprintInformationView);
        }

        private async Task ScanQrCode()
        {
            // Clears the old error before the camera opens, so a message shown afterwards comes
            // from this scan.
            this.ErrorMessage = string.Empty;
            try
            {
                var result = await this._qrCodeScanner.ScanAsync();
                // The shown Android scanner returns empty text on a cancelled scan, and a barcode
                // that is not a QR code has IsQrCode false; both get the same message.
                if (!result.IsQrCode || string.IsNullOrEmpty(result.Text))
                {
                    this.ErrorMessage = "Unable to read the QR-code.";
                    return;
                }

                // Trimmed so whitespace around the scanned text does not reach the parser. The
                // null return URL and browser type mean the app is not closed after enrolling.
                var scanResult = FingerprintInformationParser.ParseEnrollmentQrCode(result.Text.Trim());
                await this.Enroll(scanResult, null, null);
            }
            catch (CameraPermissionException exc)
            {
                Tracer.Instance.LogMessage(exc.Message);
                this.ErrorMessage = "Unable to scan QR-code, grant permission for Caltafen Fingerprint to access your device's camera";
            }
            catch (CaltafenMobileException mobileEx)
            {
                Tracer.Instance.LogMessage($"*** Unable to read the enrollment QR-code - {mobileEx.Message}");
                this.ErrorMessage = mobileEx.Message;
            }
        }

        private async Task EnrollFromParameterizedInformation(ParameterizedEnrollmentInformation info)
        {
            try
            {
                // Link data builds the same kind of scan result a QR code gives, so both paths
                // share Enroll; the return URL and browser type are passed on for closing the app
                // afterwards.
                var scanResult = FingerprintInformationParser.CreateScanResult(info.StsUrl, info.UserId, info.UsePushNotification);
                await this.Enroll(scanResult, info.ReturnUrl, info.AppOpendedFromBrowserType);
            }
            catch (CaltafenMobileException mobileEx)
            {
                this.ErrorMessage = mobileEx.Message;
            }
            finally
            {
                // Reset whether the enrollment succeeded, failed, or returned at once because
                // another one was running.
                this.StartedWithParameterizedEnrollInfo = false;
            }
        }

        /// <summary>
        /// Ping, start, key pair, fingerprint signature, push token and complete; on Enrolled the
        /// settings are saved and the authentication page shown.
        /// </summary>
        private async Task Enroll(FingerprintScanResult scanResult, string returnUrl, string browserType)
        {
            // Both the command and the link path can reach here; a second call while one runs
            // returns without a message.
            if (this.IsWorking)
            {
                return;
            }

            this.IsWorking = true;
            this.ErrorMessage = string.Empty;
            this.InformationText = "Enrolling the device...";
            Tracer.Instance.LogMessage($"Started enrollment for userId: {scanResult.UserId} at {scanResult.BaseUrl}");

            try
            {
                // Throws unless the server answers the ping with OK, so nothing is started on a
                // server that does not answer.
                await this.RequestPingEnrollment(scanResult.BaseUrl);

                var startResponse = await this.RequestStartEnrollment(scanResult);
                Tracer.Instance.LogMessage($"Result from StartEnrollment: {startResponse.Status}");
                // Any status other than Ok stops before a key pair is made, resets the prompt text
                // and names the status.
                if (startResponse.Status != EnrollmentStatus.Ok)
                {
                    this.InformationText = "Scan the QR-code from uReset to enroll this device.";
                    this.ErrorMessage = $"An error occurred. The server responded with the following error code: {startResponse.Status}.";
                    return;
                }

                var publicKey = await this._keyPairGenerator.GenerateKeyPairReturnPublicKeyAsync();
                // The prompt reports progress through CallbackForFingerprintAuthentication. A null
                // or empty signature counts as failed signing and becomes an exception that the
                // catch blocks report.
                var signature = await this._signatureCreator.CreateSignatureAsync(startResponse.DataToSign, this.CallbackForFingerprintAuthentication, false);
                if (string.IsNullOrEmpty(signature))
                {
                    throw new CreateSignatureException();
                }

                // The push token is fetched only when the scan result asks for push; otherwise an
                // empty string is both sent and saved.
                var pushToken = scanResult.UsePushAuthentication ? await this._pushNotificationProvider.GetPushNotificationToken() : string.Empty;
                var status = await this.RequestCompleteEnrollment(scanResult, signature, publicKey, pushToken);
                Tracer.Instance.LogMessage($"Result from CompleteEnrollment: {status}");
                // Only Enrolled counts as success; any other status returns before the settings
                // are saved.
                if (status != EnrollmentStatus.Enrolled)
                {
                    this.InformationText = "Scan the QR-code from uReset to enroll this device.";
                    this.ErrorMessage = $"Unable to complete the enrollment. The server responded with the following error code: {status}.";
                    return;
                }

                // Saved before navigating, so the new base URL, user id and token are already
                // stored when the authentication page opens.
                this.IsolatedStoragePersister.Save(new FingerprintSettings(scanResult.BaseUrl, scanResult.UserId, pushToken));
                this.InformationText = "The device is enrolled.";
                await this.Navigation.Navigate(ViewType.FingerprintAuthenticationView);

                // A QR scan passes no return URL, so the app is closed only after a link
                // enrollment that carried one.
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    Tracer.Instance.LogMessage("Enrolled from a link with a return url. Closing application...");
                    this._applicationCloser.CloseApplication(returnUrl, browserType);
                }
            }
            catch (UserCanceledFingerprintAuthenticationException e)
            {
                // A cancel only updates InformationText and sets no error message.
                Tracer.Instance.LogMessage($"*** User cancelled the enrollment - {e.Message}");
                this.InformationText = e.Message;
            }
            catch (CaltafenMobileException mobileEx)
            {
                Tracer.Instance.LogMessage($"*** An error occurred - {mobileEx.Message}");
                this.InformationText = "Scan the QR-code from uReset to enroll this device.";
                this.ErrorMessage = mobileEx.Message;
            }
            catch (Exception e)
            {
                // Catches every remaining exception, so failures from these steps are shown with
                // their type and message instead of being thrown.
                Tracer.Instance.LogMessage($"*** Something went wrong - {e.GetType()}, '{e.Message}'");
                this.InformationText = "Scan the QR-code from uReset to enroll this device.";
                this.ErrorMessage = $"Something went wrong, please try again\r\n{e.GetType()}, '{e.Message}'";
            }
            finally
            {
                // Runs on every exit, including the early returns, so scanning is enabled again if
                // the hardware allows it.
                this.IsWorking = false;
            }
        }

        /// <summary>
        /// Called while the prompt is open; a status not listed leaves InformationText as it was,
        /// and the current text is logged in every case.
        /// </summary>
        private void CallbackForFingerprintAuthentication(FingerprintCallbackResult result)
        {
            switch (result.Status)
            {
                case FingerprintAuthenticationCallbackStatus.NotAuthenticated:
                    this.InformationText = "Confirm the enrollment with your fingerprint.";
                    break;
                case FingerprintAuthenticationCallbackStatus.Success:
                    this.InformationText = "Valid fingerprint!";
                    break;
                case FingerprintAuthenticationCallbackStatus.Failed:
                    // Example: NumberOfTriesLeft 2 gives "Unable to recognize fingerprint, please
                    // try again. 2 tries left."
                    this.InformationText = $"Unable to recognize fingerprint, please try again. {result.NumberOfTriesLeft} tries left.";
                    break;
                case FingerprintAuthenticationCallbackStatus.Error:
                    this.InformationText = $"{result.ErrorMessage}. {result.NumberOfTriesLeft} tries left.";
                    break;
            }

            Tracer.Instance.LogMessage(this.InformationText);
        }

        private async Task RequestPingEnrollment(string baseUrl)
        {
            // Example: a base URL B gives B/v2/PingEnrollment, since the action already has its
            // version prefix.
            var pingUrl = new Uri(baseUrl + "/" + FingerprintEndpointConstants.V2.Actions.PingEnrollment);
            try
            {
                var pingResponse = await this._webApiClient.GetAsync<FingerprintPingResponse>(pingUrl);
                // Only the exact text "OK" passes; a null answer or any other result falls through
                // to UnableToPingFingerprintException.
                if (pingResponse?.Result == "OK")
                {
                    return;
                }
            }
            catch (WebException ex)
            {
                // When ThrowForWebException returns, control goes on to the ping exception below.
                this.ThrowForWebException(ex, pingUrl, baseUrl, message => new FingerprintPingHttpException(message));
            }

            throw new UnableToPingFingerprintException(pingUrl.ToString());
        }

        private async Task<FingerprintStartEnrollmentResponse> RequestStartEnrollment(FingerprintScanResult scanResult)
        {
            var startEnrollmentUrl = new Uri(scanResult.BaseUrl + "/" + FingerprintEndpointConstants.V2.Actions.StartEnrollment);
            try
            {
                var request = new FingerprintStartEnrollmentRequest(scanResult.UserId, FingerprintApplicationCapabilityProvider.ApplicationCapabilities);
                var response = await this._webApiClient.PostAsync<FingerprintStartEnrollmentRequest, FingerprintStartEnrollmentResponse>(startEnrollmentUrl, request);
                // A null response is treated like a failed call and ends in
                // GetEnrollInfoException.
                if (response != null)
                {
                    return response;
                }
            }
            catch (WebException ex)
            {
                this.ThrowForWebException(ex, startEnrollmentUrl, scanResult.BaseUrl, message => new GetEnrollInfoHttpException(message));
            }

            throw new GetEnrollInfoException();
        }

        private async Task<EnrollmentStatus> RequestCompleteEnrollment(FingerprintScanResult scanResult, string signature, string publicKey, string pushToken)
        {
            var completeEnrollmentUrl = new Uri(scanResult.BaseUrl + "/" + FingerprintEndpointConstants.V2.Actions.CompleteEnrollment);
            try
            {
                // The device id and name stay empty, as FingerprintPushTokenUpdater sends its device id.
                var request = new FingerprintCompleteEnrollmentRequest(scanResult.UserId, signature, publicKey, pushToken,
                    string.Empty, string.Empty, FingerprintApplicationCapabilityProvider.ApplicationCapabilities);
                // The answer is read directly as EnrollmentStatus; the throw after the catch is
                // reached only when ThrowForWebException returns.
                return await this._webApiClient.PostAsync<FingerprintCompleteEnrollmentRequest, EnrollmentStatus>(completeEnrollmentUrl, request);
            }
            catch (WebException ex)
            {
                this.ThrowForWebException(ex, completeEnrollmentUrl, scanResult.BaseUrl, message => new CompleteEnrollHttpException(message));
            }

            throw new CompleteEnrollException();
        }

        /// <summary>
        /// SSL chain errors come first and stop the work; an HTTP error answer gets its own message.
        /// Returns for a WebException without a response, such as a network failure.
        /// </summary>
        private void ThrowForWebException(WebException ex, Uri url, string baseUrl, Func<string, CaltafenMobileException> httpException)
        {
            // Reads the shared SslChainErrorHelper state, not this exception, so a recorded chain
            // error takes the place of any HTTP message.
            if (SslChainErrorHelper.Instance.ContainsSslChainErrors)
            {
                this.IsWorking = false;
                throw new SslCertificateNotTrustedException();
            }

            if (ex.Response is HttpWebResponse response)
            {
                // Each caller passes its own exception factory, which gets the message built from
                // the response, URL and base URL.
                throw httpException(ExceptionHelper.GetErrorMessageForWebExceptionAsResponse(response, $"{url}", baseUrl));
            }
        }
    }
}
