/*
 * Runs a sign-in approval flow that is confirmed by fingerprint. It polls a server for a pending
 * authentication request and lets the user accept or reject it. It then collects a challenge (from
 * a custom URL, a typed number or a scanned QR code), signs the server's data plus that challenge
 * behind a fingerprint prompt, and posts the signature to complete authentication. Polling starts
 * from OnLoad or the restart command through SetupAuthenticationRequestPolling, which runs
 * StartAuthentication at once and then on a timer while IsWorking stays true. StartAuthentication
 * stores the server response in _startAuthenticationResponse for ContinueAuthentication, and the
 * _isPendingRequest and _ongoingAuthentication flags keep polls from overlapping a running
 * request.
 */
namespace Caltafen.uReset.Fingerprint
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Caltafen.Fingerprint.Models;
    using Caltafen.uReset.Entities;
    using Caltafen.uReset.Mobile.Services;

    using Xamarin.Forms;

    /// <summary>
    /// Bindable view model. Every visible state (texts, flags, buttons) is a property that raises
    /// change notifications only when its value actually changes, so repeated assignments of the
    /// same value cost nothing.
    /// </summary>
    public class FingerprintAuthenticationViewModel : ViewModelBase<FingerprintSettings>
    {
        /// <summary>
        /// Timer interval in seconds for Device.StartTimer, so the server is asked for a new
        /// request roughly every 5 seconds while polling is active.
        /// </summary>
        private const int NumberOfSecondsForPolling = 5;
        /// <summary>
        /// Injected services, assigned once in the constructor and never replaced.
        /// </summary>
        private readonly IApplicationCloser _applicationCloser;
        private readonly ISignatureCreator _signatureCreator;
        private readonly IWebApiClient _webApiClient;
        private readonly IQrCodeScanner _qrCodeScanner;

        /// <summary>
        /// Backing value for ErrorMessage; an empty or null value hides the error area through
        /// ShowErrorMessage.
        /// </summary>
        private string _errorMessage;

        private string _fingerprintDialogText;

        private string _informationText;

        /// <summary>
        /// True while the fingerprint dialog is waiting for a finger.
        /// CallbackForFingerprintAuthentication sets it, and it goes false on success, on running
        /// out of tries or on rejection.
        /// </summary>
        private bool _isFingerprintAuthenticationProcess;

        /// <summary>
        /// True while a StartAuthentication call is in flight. The immediate poll and each timer
        /// tick skip starting another request while it is set, and StartAuthentication's finally
        /// block always clears it.
        /// </summary>
        private bool _isPendingRequest;

        /// <summary>
        /// Counts the polling timers started; only the latest one keeps running.
        /// </summary>
        private int _pollingRound;

        /// <summary>
        /// Backing value for IsWorking, which doubles as the polling switch: the timer callback
        /// returns false, ending the timer, once this is false.
        /// </summary>
        private bool _isWorking;

        /// <summary>
        /// Set only by SetStartedWithCustomUrl when a non-empty value is given. It is handed to the
        /// application closer after a successful custom-URL authentication.
        /// </summary>
        private string _returnUrl;

        private bool _showRestartButton;
        
        /// <summary>
        /// Like _returnUrl, kept only when non-empty and passed along with it when the app closes.
        /// </summary>
        private string _appOpenedFromBrowserType;
        /// <summary>
        /// Challenge delivered through the custom URL. When non-blank it is used as is, which skips
        /// both number entry and QR scanning. ResetState clears it.
        /// </summary>
        private string _challenge;
        /// <summary>
        /// True from just after Task.Yield in ContinueAuthentication until that method's finally
        /// block. While set, polling does not start new requests, StartAuthentication does not
        /// raise the accept/reject decision, and OnDisappear does not reset state.
        /// </summary>
        private bool _ongoingAuthentication;
        private string _userNumberChallenge;
        private bool _isNumberChallengeVisible;
        /// <summary>
        /// Set on iOS once a signature has been produced, so the next OnLoad skips restarting
        /// polling exactly once and then clears the flag.
        /// </summary>
        private bool _iOSPostBiometricOperation;

        /// <summary>
        /// Most recent start response. It is null until the first successful StartAuthentication,
        /// and ContinueAuthentication bails out with an error while it is null.
        /// </summary>
        private FingerprintStartAuthenticationResponse _startAuthenticationResponse;
        /// <summary>
        /// Backing value for the accept/reject prompt. It is true only after an Ok start response
        /// that needs a user decision.
        /// </summary>
        private bool _hasPendingAuthenticationRequestDecision;

        public FingerprintAuthenticationViewModel(MobileApplicationServices<FingerprintSettings> services, FingerprintSettings data, ISignatureCreator signatureCreator, IWebApiClient webApiClient, IApplicationCloser applicationCloser, IQrCodeScanner qrCodeScanner)
            : base(services, data)
        {
            this._signatureCreator = signatureCreator;
            this._webApiClient = webApiClient;
            this._applicationCloser = applicationCloser;
            this._qrCodeScanner = qrCodeScanner;
            // Task-returning handlers are wrapped in AsyncRelayCommand, and the two synchronous
            // ones use the Xamarin.Forms Command.
            this.StartAuthenticationCommand = new AsyncRelayCommand(this.StartAuthentication);
            this.SettingsActionToolbarCommand = new AsyncRelayCommand(this.SettingsActionToolbar);
            this.RestartAuthenticationPollingCommand = new Command(this.RestartAuthenticationPolling);
            this.CancelAuthenticationCommand = new Command(this.TriggerCancelAuthentication);
            this.ContinueAuthenticationCommand = new AsyncRelayCommand(this.ContinueAuthentication);
            this.RejectAuthenticationCommand = new AsyncRelayCommand(this.RejectAuthentication);
        }

        public ICommand StartAuthenticationCommand { get; }

        public ICommand SettingsActionToolbarCommand { get; }

        public ICommand RestartAuthenticationPollingCommand { get; }

        public ICommand CancelAuthenticationCommand { get; }

        public ICommand ContinueAuthenticationCommand { get; }

        public ICommand RejectAuthenticationCommand { get; }
        
        /// <summary>
        /// Assembly that holds the embedded SVG images; the *SvgPath strings below are manifest
        /// resource names inside it.
        /// </summary>
        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public string DarkThumbSvgPath => "Caltafen.uReset.Fingerprint.Images.DarkThumb.svg";

        public string LogoSvgPath => "Caltafen.uReset.Fingerprint.Images.FingerprintLogo.svg";

        public string SettingsSvgPath => "Caltafen.uReset.Fingerprint.Images.settings.svg";

        public string FingerprintSvgPath => "Caltafen.uReset.Fingerprint.Images.fingerprint.svg";

        public string StartAuthenticationText => "Start authentication";

        public string UserNumberChallenge
        {
            get => _userNumberChallenge;
            set
            {
                // Skipping equal values stops a two-way binding from echoing the same text back as
                // another change notification.
                if (value == _userNumberChallenge)
                {
                    return;
                }

                _userNumberChallenge = value;
                OnPropertyChanged(nameof(UserNumberChallenge));
            }
        }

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
                // ShowErrorMessage is computed from ErrorMessage, so it must be re-notified every
                // time ErrorMessage changes.
                OnPropertyChanged(nameof(this.ShowErrorMessage));
            }
        }

        public bool ShowErrorMessage => !string.IsNullOrEmpty(this.ErrorMessage);

        /// <summary>
        /// True only between SetStartedWithCustomUrl and a success-close, a rejection or
        /// ResetState. While true, an Ok start response goes straight to the fingerprint step, and
        /// success closes the app.
        /// </summary>
        public bool StartedWithCustomUrl { get; private set; }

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

        public bool IsFingerprintAuthenticationProcess
        {
            get
            {
                return this._isFingerprintAuthenticationProcess;
            }
            private set
            {
                if (this._isFingerprintAuthenticationProcess != value)
                {
                    this._isFingerprintAuthenticationProcess = value;
                    OnPropertyChanged(nameof(this.IsFingerprintAuthenticationProcess));
                }
            }
        }

        public string FingerprintDialogText
        {
            get
            {
                return this._fingerprintDialogText;
            }

            private set
            {
                if (this._fingerprintDialogText != value)
                {
                    this._fingerprintDialogText = value;
                    OnPropertyChanged(nameof(this.FingerprintDialogText));
                }
            }
        }

        public bool IsWorking
        {
            get
            {
                return this._isWorking;
            }

            set
            {
                if (this._isWorking != value)
                {
                    this._isWorking = value;
                    OnPropertyChanged(nameof(IsWorking));
                }
            }
        }

        public bool ShowRestartButton
        {
            get
            {
                return this._showRestartButton;
            }

            private set
            {
                if (this._showRestartButton == value)
                {
                    return;
                }

                this._showRestartButton = value;

                OnPropertyChanged(nameof(this.ShowRestartButton));
            }
        }

        public bool IsNumberChallengeVisible
        {
            get => _isNumberChallengeVisible;
            private set
            {
                if (_isNumberChallengeVisible == value)
                {
                    return;
                }

                _isNumberChallengeVisible = value;
                OnPropertyChanged(nameof(IsNumberChallengeVisible));
                // IsNumberChallengeHidden is the inverse of this flag, so both notifications go
                // out together.
                OnPropertyChanged(nameof(IsNumberChallengeHidden));
            }
        }

        public bool IsNumberChallengeHidden => !_isNumberChallengeVisible;

        public bool HasPendingAuthenticationRequestDecision
        {
            get
            {
                return _hasPendingAuthenticationRequestDecision;
            }
            private set
            {
                if (_hasPendingAuthenticationRequestDecision == value)
                {
                    return;
                }

                _hasPendingAuthenticationRequestDecision = value;
                OnPropertyChanged(nameof(HasPendingAuthenticationRequestDecision));
            }
        }

        /// <summary>
        /// Computed on read from IsWorking; it has no backing field of its own.
        /// </summary>
        public bool IsButtonEnabled => !IsWorking;

        /// <summary>
        /// Hides the restart button and starts a new polling round. If IsWorking is still true,
        /// SetupAuthenticationRequestPolling returns early and the existing timer keeps running.
        /// </summary>
        private void RestartAuthenticationPolling()
        {
            Tracer.Instance.LogMessage("Back button clicked - restart authentication polling");
            this.ShowRestartButton = false;
            this.SetupAuthenticationRequestPolling();
        }

        private async Task SettingsActionToolbar()
        {
            await this.Navigation.Navigate(ViewType.FingerprintEnrollmentView);
        }

        /// <summary>
        /// Progress callback handed to CreateSignatureAsync, which maps each fingerprint status to
        /// dialog or information text. Example: Failed with NumberOfTriesLeft 2 shows "Unable to
        /// recognize fingerprint, please try again. 2 tries left." in the dialog and keeps the
        /// prompt open. With 0 tries left, the same text also moves to InformationText and the
        /// prompt flag goes false.
        /// </summary>
        private void CallbackForFingerprintAuthentication(FingerprintCallbackResult result)
        {
            var numberOfTriesLeftText = string.Empty;

            switch (result.Status)
            {
                case FingerprintAuthenticationCallbackStatus.NotAuthenticated:
                    FingerprintDialogText = "Approve the request with your fingerprint.";
                    IsFingerprintAuthenticationProcess = true;
                    break;
                case FingerprintAuthenticationCallbackStatus.Success:
                    InformationText = "Valid fingerprint!";
                    IsFingerprintAuthenticationProcess = false;
                    break;
                case FingerprintAuthenticationCallbackStatus.Failed:
                    numberOfTriesLeftText = $"Unable to recognize fingerprint, please try again. {result.NumberOfTriesLeft} tries left.";
                    FingerprintDialogText = numberOfTriesLeftText;
                    break;
                case FingerprintAuthenticationCallbackStatus.Error:
                    numberOfTriesLeftText = $"{result.ErrorMessage}. {result.NumberOfTriesLeft} tries left.";
                    FingerprintDialogText = numberOfTriesLeftText;
                    break;
                // An unrecognised status first closes the prompt flag so the UI is not left
                // waiting, then throws.
                default:
                    IsFingerprintAuthenticationProcess = false;
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }

            // Only Failed and Error consume tries; reaching zero ends the fingerprint process.
            // Example: Error with 0 left copies "<message>. 0 tries left." into InformationText.
            if (result.NumberOfTriesLeft < 1 &&
                (result.Status == FingerprintAuthenticationCallbackStatus.Error || result.Status == FingerprintAuthenticationCallbackStatus.Failed))
            {
                IsFingerprintAuthenticationProcess = false;

                if (!string.IsNullOrEmpty(numberOfTriesLeftText))
                {
                    InformationText = numberOfTriesLeftText;
                }
            }

            // Logs the current InformationText, which this call may not have changed.
            Tracer.Instance.LogMessage(InformationText);
        }

        /// <summary>
        /// One polling step. It asks the server whether a request is waiting and then either
        /// continues straight to signing, shows the accept/reject decision, or does nothing so the
        /// next tick tries again.
        /// </summary>
        private async Task StartAuthentication()
        {
            // Set before the first await so a timer tick arriving during the request does not
            // start a second one.
            this._isPendingRequest = true;
            HasPendingAuthenticationRequestDecision = false;
            // Clears any number typed for a previous request so it cannot be submitted against a
            // new one.
            UserNumberChallenge = string.Empty;

            try
            {
                this.ErrorMessage = string.Empty;

                Tracer.Instance.LogMessage("***");
                Tracer.Instance.LogMessage($"Started Authentication process for userId: {Settings.UserId}");
                
                _startAuthenticationResponse = await RequestStartAuthentication();
                
                // Runs before the status check, so the number field follows the newest response's
                // challenge type even when that status is not Ok.
                SetNumberChallengeVisibility();

                Tracer.Instance.LogMessage($"Result from StartAuthentication: {_startAuthenticationResponse.Status} ({(int)_startAuthenticationResponse.Status})");
                if (_startAuthenticationResponse.Status == AuthenticationStatus.Ok)
                {
                    // A request was found, so polling stops: the timer callback sees IsWorking
                    // false at its next tick and ends.
                    IsWorking = false;

                    // Custom-URL launches skip the accept/reject prompt and go directly to the
                    // fingerprint step.
                    if (StartedWithCustomUrl)
                    {
                        Tracer.Instance.LogMessage("App was started with custom url, go to fingerprint directly.");
                        await ContinueAuthentication();
                    }
                    else if (Device.RuntimePlatform == Device.Android && _startAuthenticationResponse.ChallengeType == ChallengeType.None)
                    {
                        // On Android, a request with no challenge is continued without asking the
                        // user first.
                        await ContinueAuthentication();
                    }
                    else
                    {
                        // While ContinueAuthentication is running, the accept/reject prompt is not
                        // re-raised for the same request.
                        if (!_ongoingAuthentication)
                        {
                            HasPendingAuthenticationRequestDecision = true;
                        }

                        Tracer.Instance.LogMessage($"HasPendingAuthReqDec:\u00A0{HasPendingAuthenticationRequestDecision}");
                        Tracer.Instance.LogMessage("User\u00A0needs\u00A0to\u00A0accept\u00A0or\u00A0decline\u00A0authentication\u00A0request.");
                    }
                }
                else if (_startAuthenticationResponse.Status == AuthenticationStatus.NoSession 
                         || _startAuthenticationResponse.Status == AuthenticationStatus.Authenticated 
                         || _startAuthenticationResponse.Status == AuthenticationStatus.InvalidSignature 
                         || _startAuthenticationResponse.Status == AuthenticationStatus.Incompatible 
                         || _startAuthenticationResponse.Status == AuthenticationStatus.InvalidChallenge)
                {
                    // These statuses mean there is nothing to approve. IsWorking stays true, so
                    // polling carries on.
                    Tracer.Instance.LogMessage("No pending request");
                    this._isPendingRequest = false;
                    HasPendingAuthenticationRequestDecision = false;
                }
                else
                {
                    // Any other status is reported as a server error. IsWorking is left unchanged,
                    // so polling continues.
                    this.ErrorMessage = $"An error occurred. The server responded with the following error code: {_startAuthenticationResponse.Status}.";
                }
            }
            catch (UserCanceledFingerprintAuthenticationException e)
            {
                Tracer.Instance.LogMessage($"*** User cancelled the request - {e.Message}");
                // A user cancellation is shown as information rather than as an error.
                this.InformationText = e.Message;
            }
            catch (CaltafenMobileException mobileEx)
            {
                Tracer.Instance.LogMessage($"*** An error occurred - {mobileEx.Message}");
                this.ErrorMessage = mobileEx.Message;
            }
            catch (Exception e)
            {
                Tracer.Instance.LogMessage($"*** Something went wrong - {e.GetType()}, '{e.Message}'");
                this.ErrorMessage = $"Something went wrong, please try again\r\n{e.GetType()}, '{e.Message}'";
            }
            finally
            {
                // Always released, even after an exception, so the next tick can poll again.
                this._isPendingRequest = false;
            }
        }

        private void SetNumberChallengeVisibility()
        {
            // Only NumberInput requests show the number entry field; every other challenge type
            // hides it.
            IsNumberChallengeVisible = _startAuthenticationResponse.ChallengeType == ChallengeType.NumberInput;
        }

        /// <summary>
        /// Runs after the user accepts, or directly from StartAuthentication. It resolves the
        /// challenge, has the fingerprint sign the data, posts the signature, and maps the server's
        /// verdict to UI state. Every failure path stops work and offers the restart button.
        /// </summary>
        private async Task ContinueAuthentication()
        {
            HasPendingAuthenticationRequestDecision = false;
            ErrorMessage = string.Empty;

            Tracer.Instance.LogMessage("Authentication request continues. Either user accepted request or no acceptance was needed.");

            try
            {
                // Because && binds tighter than ||, this reads: no start response, or (custom-URL
                // launch and a challenge is required but none arrived in the URL). Example: custom
                // URL, ChallengeType Qr, _challenge "" gives the restart prompt instead of
                // scanning.
                if (_startAuthenticationResponse == null ||
                    StartedWithCustomUrl &&
                    _startAuthenticationResponse.ChallengeType != ChallengeType.None &&
                    string.IsNullOrWhiteSpace(_challenge))
                {
                    Tracer.Instance.LogMessage("Authentication info result is null or provided challenge via custom url not present. Need to reset the process.");

                    InformationText = "Tap the back button to try to log in again.";
                    ErrorMessage = "Unable to complete the authentication request.";

                    IsWorking = false;
                    ShowRestartButton = true;
                    HasPendingAuthenticationRequestDecision = false;
                    return;
                }

                // Forces the rest of the method to run as a later continuation, so the caller
                // regains control before authentication begins.
                await Task.Yield();
                _ongoingAuthentication = true;

                // A challenge supplied through the custom URL wins over every other source and is
                // not validated here.
                var challenge = _challenge;
                // The typed number is used only when the custom URL did not provide a challenge.
                if (_startAuthenticationResponse.ChallengeType == ChallengeType.NumberInput &&
                    string.IsNullOrWhiteSpace(_challenge))
                {
                    if (string.IsNullOrWhiteSpace(UserNumberChallenge))
                    {
                        Tracer.Instance.LogMessage("Number challenge not provided.");

                        InformationText = "Tap the back button to try to log in again.";
                        ErrorMessage = "Number challenge not provided.";

                        IsWorking = false;
                        ShowRestartButton = true;
                        HasPendingAuthenticationRequestDecision = false;
                        return;
                    }

                    // Throws AuthenticationNumberChallengeValidationException on bad input, which
                    // is handled by the matching catch below.
                    challenge = ValidateNumberChallenge(this.UserNumberChallenge);
                    UserNumberChallenge = string.Empty;
                }
                else if (_startAuthenticationResponse.ChallengeType == ChallengeType.Qr &&
                         string.IsNullOrWhiteSpace(_challenge))
                {
                    // Returns null when scanning yields no QR text or camera permission is
                    // missing.
                    var qrCodeText = await ScanQrCode();
                    if (string.IsNullOrWhiteSpace(qrCodeText))
                    {
                        Tracer.Instance.LogMessage("Unable to scan challenge.");

                        InformationText = "Tap the back button to try to log in again.";
                        ErrorMessage = "Unable to scan the QR-code.";

                        IsWorking = false;
                        ShowRestartButton = true;
                        HasPendingAuthenticationRequestDecision = false;
                        return;
                    }

                    // If parsing throws AuthenticationQrCodeParserException, the catch below
                    // handles it. The parsed value must then pass the 64-character check.
                    var parsedChallenge = FingerprintInformationParser.ParseAuthenticationQrChallenge(qrCodeText);
                    challenge = ValidateQrCodeChallenge(parsedChallenge);
                }
                else if (_startAuthenticationResponse.ChallengeType != ChallengeType.None && string.IsNullOrWhiteSpace(_challenge))
                {
                    ShowRestartButton = true;
                    IsWorking = false;

                    InformationText = "Tap the back button to try to log in again.";
                    ErrorMessage = "The required challenge has not been provided.";

                    HasPendingAuthenticationRequestDecision = false;

                    Tracer.Instance.LogMessage("The required challenge has not been provided.");
                    return;
                }

                // The fingerprint prompt happens here, with CallbackForFingerprintAuthentication
                // updating the texts. A UserCanceledFingerprintAuthenticationException raised
                // during signing reaches the catch below, which turns it into a rejection.
                var signedAuthInfo = await SignAuthenticationInfo(_startAuthenticationResponse, challenge);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Set only after signing succeeds, so the OnLoad that follows the biometric UI
                    // does not start a new polling round.
                    _iOSPostBiometricOperation = true;
                }

                Tracer.Instance.LogMessage($"Challenge prior complete auth: {challenge}");
                var completeAuthStatus = await RequestCompleteAuthentication(signedAuthInfo, challenge);
                
                Tracer.Instance.LogMessage($"CompleteAuthStatus: {completeAuthStatus}");

                switch (completeAuthStatus)
                {
                    // Polling has already stopped, so the restart button is shown.
                    case AuthenticationStatus.NoSession:
                        // IsWorking and the error text are left untouched here; only the restart
                        // button and the hint are shown.
                        InformationText = "Tap the back button to try to log in again.";
                        ShowRestartButton = true;
                        return;
                    case AuthenticationStatus.Authenticated:
                        Tracer.Instance.LogMessage("Successfully authenticated!");
                        InformationText = "Successfully authenticated! You can now close this app.";
                        IsWorking = false;
                        ShowRestartButton = true;
                        if (StartedWithCustomUrl)
                        {
                            Tracer.Instance.LogMessage("App is started with custom url. Closing application...");
                            // Cleared before closing so that any later success in this instance
                            // does not close the app again.
                            StartedWithCustomUrl = false;
                            _applicationCloser.CloseApplication(_returnUrl, _appOpenedFromBrowserType);
                        }
                        else
                        {
                            Tracer.Instance.LogMessage("The app was not started with custom url.");
                        }

                        break;
                    case AuthenticationStatus.InvalidSignature:
                        Tracer.Instance.LogMessage("Invalid signature!");
                        InformationText = "Tap the back button to try to log in again.";
                        ErrorMessage = "Unable to complete the authentication request.";
                        IsWorking = false;
                        ShowRestartButton = true;
                        HasPendingAuthenticationRequestDecision = false;
                        break;
                    case AuthenticationStatus.InvalidChallenge:
                        Tracer.Instance.LogMessage("Start auth - InvalidChallenge");
                        // Also clears _isPendingRequest and stops work so that only the restart
                        // button can begin a new attempt.
                        this.IsWorking = false;
                        this._isPendingRequest = false;
                        HasPendingAuthenticationRequestDecision = false;
                        this.InformationText = "Tap the back button to try to log in again.";
                        ErrorMessage = "Invalid challenge entered";
                        ShowRestartButton = true;
                        break;
                    default:
                        // Unknown completion statuses show the code but leave IsWorking and the
                        // restart button as they are.
                        this.ErrorMessage = $"An error occurred. The server responded with the following error code: {completeAuthStatus}.";
                        Tracer.Instance.LogMessage($"Could not authenticate {completeAuthStatus}");
                        break;
                }
            }
            catch (AuthenticationNumberChallengeValidationException)
            {
                Tracer.Instance.LogMessage("Invalid Number challenge.");
                InformationText = "Tap the back button to try to log in again.";
                ErrorMessage = "Invalid number challenge.";
                IsWorking = false;
                ShowRestartButton = true;
                HasPendingAuthenticationRequestDecision = false;
            }
            catch (AuthenticationQrCodeParserException exc)
            {
                Tracer.Instance.LogMessage($"An error occurred while parsing QR-code challenge: {exc.Message}");
                InformationText = "Tap the back button to try to log in again.";
                ErrorMessage = "Invalid QR-code for authentication.";
                IsWorking = false;
                ShowRestartButton = true;
                HasPendingAuthenticationRequestDecision = false;
            }
            catch (AuthenticationQrCodeChallengeValidationException exc)
            {
                Tracer.Instance.LogMessage($"Invalid QR-code challenge: {exc.Message}");
                InformationText = "Tap the back button to try to log in again.";
                ErrorMessage = "Invalid QR-code for authentication.";
                IsWorking = false;
                ShowRestartButton = true;
                HasPendingAuthenticationRequestDecision = false;
            }
            catch (UserCanceledFingerprintAuthenticationException)
            {
                Tracer.Instance.LogMessage("*** User cancelled the request - Rejected");
                // A cancelled fingerprint prompt is treated as the user declining, so the session
                // is rejected on the server as well.
                await RejectAuthentication();
            }
            catch (FingerprintAuthenticationErrorException e)
            {
                Tracer.Instance.LogMessage($"*** Unrecoverable error - Type: {e.GetType()}, Message: '{e.Message}'");
                ErrorMessage = e.Message;
                IsWorking = false;
            }
            catch (CaltafenMobileException mobileEx)
            {
                Tracer.Instance.LogMessage($"*** Something went wrong - MobileException - {mobileEx.GetType()}, '{mobileEx.Message}'");
                ErrorMessage = mobileEx.Message;
            }
            catch (Exception e)
            {
                Tracer.Instance.LogMessage($"*** Something went wrong - {e.GetType()}, '{e.Message}'");
                ErrorMessage = "Something went wrong, please try again";
            }
            finally
            {
                // Always runs, which re-enables polling and OnDisappear resets and drops any typed
                // number.
                _ongoingAuthentication = false;
                UserNumberChallenge = string.Empty;
                Tracer.Instance.LogMessage("End of authentication process.");
            }
        }

        /// <summary>
        /// Accepts 3 to 10 characters that are all digits and returns the input unchanged. Example:
        /// "4821" passes, while "12" and "12a4" throw. Char.IsDigit also accepts non-ASCII decimal
        /// digits.
        /// </summary>
        private static string ValidateNumberChallenge(string challenge)
        {
            var challengeLength = challenge.Length;
            if (challengeLength < 3 ||
                challengeLength > 10 ||
                !challenge.ToCharArray().All(Char.IsDigit))
            {
                throw new AuthenticationNumberChallengeValidationException($"Fingerprint parsing error. Number challenge of invalid length or does not consists of digits only: challenge: {challenge}, accepted challenge length: 10");
            }

            return challenge;
        }

        /// <summary>
        /// Checks only that the length is exactly 64 characters; the content is not inspected.
        /// </summary>
        private static string ValidateQrCodeChallenge(string challenge)
        {
            var challengeLength = challenge.Length;
            if (challengeLength != 64)
            {
                Tracer.Instance.LogMessage($"Unknown challenge data format: {challenge}, length: {challenge.Length}");
                throw new AuthenticationQrCodeChallengeValidationException($"Fingerprint validation error. Unexpected number challenge length: {challengeLength}." +
                    "accepted challenge length: 64");
            }

            return challenge;
        }

        /// <summary>
        /// Returns the trimmed text only when the scanner reports a QR code with non-empty text,
        /// and null otherwise. On a camera permission error it sets ErrorMessage before returning
        /// null, and the caller then sets its own error text.
        /// </summary>
        private async Task<string> ScanQrCode()
        {
            try
            {
                var result = await _qrCodeScanner.ScanAsync();
                if (result.IsQrCode && !string.IsNullOrEmpty(result.Text))
                {
                    return result.Text.Trim();
                }

                return null;
            }
            catch (CameraPermissionException exc)
            {
                Tracer.Instance.LogMessage(exc.Message);
                this.ErrorMessage = "Unable to scan QR-code, grant permission for Caltafen Fingerprint to access your device's camera";
                return null;
            }
        }

        private void TriggerCancelAuthentication()
        {
            // Bound to the cancel command; the signature creator is asked to stop any fingerprint
            // prompt it is showing.
            this._signatureCreator.CancelFingerprintAuthentication();
        }

        /// <summary>
        /// Tells the server to reject the session, then always ends the flow with the restart
        /// button. The information text stays "You have rejected..." unless the server returns a
        /// non-Ok status. Exceptions set ErrorMessage but do not change that text.
        /// </summary>
        private async Task RejectAuthentication()
        {
            HasPendingAuthenticationRequestDecision = false;
            Tracer.Instance.LogMessage("Reject Authentication");
            this.ErrorMessage = string.Empty;

            var informationText = "You have rejected the authentication request.";
            try
            {
                var status = await SendRejectSessionRequest();

                if (status != FingerprintAuthenticationStatus.Ok)
                {
                    informationText = "Unable to reject the authentication request.";
                }
            }
            catch (CaltafenMobileException mobileEx)
            {
                this.ErrorMessage = mobileEx.Message;
            }
            catch (Exception e)
            {
                this.ErrorMessage = $"Something went wrong, please try again\r\n{e.GetType()}, {e.Message}";
            }

            // These end-of-flow updates run whether or not the request succeeded.
            StartedWithCustomUrl = false;
            InformationText = informationText;
            IsFingerprintAuthenticationProcess = false;
            IsWorking = false;
            ShowRestartButton = true;
        }

        /// <summary>
        /// Posts the user id and the app's capabilities to the start endpoint, whose URL is
        /// Settings.Url joined with the action name by "/". It returns the response or throws one
        /// of the GetAuthenticationInfo exceptions. Exceptions other than WebException pass through
        /// unchanged.
        /// </summary>
        private async Task<FingerprintStartAuthenticationResponse> RequestStartAuthentication()
        {
            Tracer.Instance.LogMessage("About to request start authentication");

            var startAuthenticationUrl = new Uri(Settings.Url + "/" + FingerprintEndpointConstants.V2.Actions.StartAuthentication);
            Tracer.Instance.LogMessage($"Start authentication URL from settings: {startAuthenticationUrl}");

            try
            {
                var startAuthRequest = new FingerprintStartAuthenticationRequest(Settings.UserId, FingerprintApplicationCapabilityProvider.ApplicationCapabilities);
                var startAuthResponse = await _webApiClient.PostAsync<FingerprintStartAuthenticationRequest, FingerprintStartAuthenticationResponse>(startAuthenticationUrl, startAuthRequest);
                if (startAuthResponse == null)
                {
                    // A null body is treated as a failure, so callers never receive a null
                    // response.
                    throw new GetAuthenticationInfoException();
                }

                return startAuthResponse;
            }
            catch (WebException ex)
            {
                // Certificate chain problems are checked first; they stop polling and surface as
                // SslCertificateNotTrustedException.
                if (SslChainErrorHelper.Instance.ContainsSslChainErrors)
                {
                    this.IsWorking = false;
                    throw new SslCertificateNotTrustedException();
                }

                // When the server did answer, the helper builds a message from the HTTP response.
                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    var message = ExceptionHelper.GetErrorMessageForWebExceptionAsResponse(response, $"{startAuthenticationUrl}", Settings.Url);
                    throw new GetAuthenticationInfoHttpException(message);
                }
            }

            // Reached when a WebException carried no HTTP response.
            throw new GetAuthenticationInfoException();
        }

        /// <summary>
        /// Posts the user id as the request body to the reject endpoint. WebExceptions map to
        /// exceptions the same way as in RequestStartAuthentication.
        /// </summary>
        private async Task<FingerprintAuthenticationStatus> SendRejectSessionRequest()
        {
            Tracer.Instance.LogMessage("Reject session");

            var rejectSessionUrl = new Uri(Settings.Url + "/" + FingerprintEndpointConstants.V2.Actions.RejectAuthenticationSession);
            try
            {
                return await _webApiClient.PostAsync<Guid, FingerprintAuthenticationStatus>(rejectSessionUrl, Settings.UserId);
            }
            catch (WebException ex)
            {
                if (SslChainErrorHelper.Instance.ContainsSslChainErrors)
                {
                    this.IsWorking = false;
                    throw new SslCertificateNotTrustedException();
                }

                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    var message = ExceptionHelper.GetErrorMessageForWebExceptionAsResponse(response, $"{rejectSessionUrl}", Settings.Url);
                    throw new RejectAuthenticationHttpException(message);
                }
            }

            throw new RejectAuthenticationException();
        }

        /// <summary>
        /// Builds the text to sign from the server's data followed directly by the challenge.
        /// Example: DataToSign "abc" with challenge "123456" gives "abc123456". With ChallengeType
        /// None the challenge is ignored and only "abc" is signed.
        /// </summary>
        private async Task<string> SignAuthenticationInfo(FingerprintStartAuthenticationResponse authInfo, string challenge)
        {
            Tracer.Instance.LogMessage("About to sign auth info");
            var authInfoDataToSign = authInfo.ChallengeType == ChallengeType.None
                ? authInfo.DataToSign
                : $"{authInfo.DataToSign}{challenge}";
            var signature = await _signatureCreator.CreateSignatureAsync(authInfoDataToSign, CallbackForFingerprintAuthentication, true);
            // An empty or null signature becomes CreateSignatureException, so
            // RequestCompleteAuthentication never receives an empty value.
            if (string.IsNullOrEmpty(signature))
            {
                throw new CreateSignatureException();
            }

            Tracer.Instance.LogMessage("Auth info is signed");
            return signature;
        }

        /// <summary>
        /// Posts user id, challenge and signature to the completion endpoint and returns the
        /// server's AuthenticationStatus. WebExceptions map to exceptions as in the other request
        /// methods.
        /// </summary>
        private async Task<AuthenticationStatus> RequestCompleteAuthentication(string signedAuthenticationInfo, string challenge)
        {
            var completeAuthUrl = new Uri(Settings.Url + "/" + FingerprintEndpointConstants.V2.Actions.CompleteAuthentication);
            try
            {
                Tracer.Instance.LogMessage($"About to request Complete Authentication at url {completeAuthUrl}");

                var completeAuthenticationData = new FingerprintCompleteAuthenticationRequest(Settings.UserId, challenge, signedAuthenticationInfo);
                var status = await _webApiClient.PostAsync<FingerprintCompleteAuthenticationRequest, AuthenticationStatus>(completeAuthUrl, completeAuthenticationData);
                return status;
            }
            catch (WebException ex)
            {
                if (SslChainErrorHelper.Instance.ContainsSslChainErrors)
                {
                    this.IsWorking = false;
                    throw new SslCertificateNotTrustedException();
                }

                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    var message = ExceptionHelper.GetErrorMessageForWebExceptionAsResponse(response, $"{completeAuthUrl}", Settings.Url);
                    throw new CompleteAuthenticationHttpException(message);
                }
            }

            throw new CompleteAuthenticationInfoException();
        }

        /// <summary>
        /// Switches the view model into custom-URL mode. The return URL and browser type replace
        /// the stored values only when non-empty, so earlier values survive empty arguments. The
        /// challenge is always overwritten, even with null or empty.
        /// </summary>
        public void SetStartedWithCustomUrl(string returnUrl, string appOpenedFromBrowserType, string challenge)
        {
            Tracer.Instance.LogMessage("The app is started with custom url, app should close if user successfully authenticates, returnUrl: " + returnUrl + ", browserType: " + appOpenedFromBrowserType + ", challenge: '" + challenge + "'.");
            this.StartedWithCustomUrl = true;

            if (!string.IsNullOrEmpty(returnUrl))
            {
                this._returnUrl = returnUrl;
            }

            if (!string.IsNullOrEmpty(appOpenedFromBrowserType))
            {
                this._appOpenedFromBrowserType = appOpenedFromBrowserType;
            }

            this._challenge = challenge;
        }

        public override void OnLoad()
        {
            Tracer.Instance.LogMessage("OnLoad for authentication VM");
            base.OnLoad();

            // Consumes the one-time iOS flag set after signing, so returning from the biometric UI
            // does not restart polling.
            if(_iOSPostBiometricOperation)
            {
                Tracer.Instance.LogMessage("This is _iOSPostBiometricOperation, skip setting up polling");
                _iOSPostBiometricOperation = false;
                return;
            }

            // Any earlier restart prompt is hidden before a new polling round starts.
            this.ShowRestartButton = false;
            this.SetupAuthenticationRequestPolling();
        }

        /// <summary>
        /// Polls once now, then every 5 seconds until IsWorking goes false. The IsWorking guard
        /// stops a second timer from stacking on a running one, and a timer from an earlier round
        /// stops at its next tick.
        /// </summary>
        private void SetupAuthenticationRequestPolling()
        {
            Tracer.Instance.LogMessage("SetupAuthenticationRequestPolling().");
            // Clears any old error before this polling round begins.
            this.ErrorMessage = string.Empty;

            if (this.IsWorking)
            {
                Tracer.Instance.LogMessage("IsWorking, don't check for new authentication request.");
                return;
            }

            // Set before the first poll. An Ok start response later sets it false, which ends this
            // round's timer.
            this.IsWorking = true;
            this.InformationText = "Checking for an authentication request...";

            // Poll immediately
            if (!this._isPendingRequest && !_ongoingAuthentication)
            {
                // Dispatched to the main thread and not awaited, so setup finishes before the
                // first request completes.
                Device.BeginInvokeOnMainThread(async () => await this.StartAuthentication());
            }

            // Each timer captures its own round number. Example: after rounds 1 and 2 the older
            // timer compares 1 with 2, returns false without calling Callback because &&
            // short-circuits, and Device.StartTimer stops repeating it.
            var round = ++this._pollingRound;
            Device.StartTimer(TimeSpan.FromSeconds(NumberOfSecondsForPolling), () => round == this._pollingRound && Callback());
        }

        /// <summary>
        /// Resets state when the view goes away, except during an authentication, where the
        /// disappearance may come from the biometric UI covering the page.
        /// </summary>
        public void OnDisappear()
        {
            Tracer.Instance.LogMessage("Authentication VM OnDisappear");

            if (_ongoingAuthentication)
            {
                Tracer.Instance.LogMessage("Ongoing Authentication, probably disappearing because of biometric UI. Don't reset VM state");
                return;
            }

            Tracer.Instance.LogMessage("Reset VM state");
            ResetState();
        }

        /// <summary>
        /// Timer tick. Returning false stops the timer once IsWorking is off; otherwise it starts a
        /// poll unless a request or an authentication is already running, and returns true to keep
        /// ticking.
        /// </summary>
        private bool Callback()
        {
            if (!this.IsWorking)
            {
                Tracer.Instance.LogMessage("Callback() - Stop poll for authentication");
                return false;
            }

            if (!this._isPendingRequest && !_ongoingAuthentication)
            {
                Tracer.Instance.LogMessage("No pending authentication request, poll for one.");
                Device.BeginInvokeOnMainThread(async () => { await this.StartAuthentication(); });
            }

            return true;
        }

        /// <summary>
        /// Stops polling at the next tick, cancels any fingerprint prompt and leaves custom-URL
        /// mode. It also clears the decision prompt and both challenge sources so a later load
        /// starts fresh.
        /// </summary>
        private void ResetState()
        {
            IsWorking = false;
            this._signatureCreator.CancelFingerprintAuthentication();

            StartedWithCustomUrl = false;
            HasPendingAuthenticationRequestDecision = false;

            _challenge = string.Empty;
            UserNumberChallenge = string.Empty;
        }
    }
}
