/*
 * View model for the setup page. It accepts a secret typed in, read from a scanned QR code, or
 * passed in as enrollment data. SaveSecretAndNavigate writes the secret into the shared settings
 * and tests it by generating a one-time password; only if that succeeds does it persist the
 * settings and open the code page. Failures are reported through ErrorMessage. Enrollment data
 * from SetParameterizedEnrollmentInformation is consumed on the next OnLoad, which saves it
 * automatically, and back navigation is enabled only once a secret is stored.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator
{
    public class SetupVm : AuthenticatorVmBase
    {
        private readonly OneTimePasswordGenerator _otpGenerator;
        private readonly IQrCodeScanner _qrCodeScanner;
        private string _errorMessage;
        private bool _isInEnterSecretMode;
        /// <summary>
        /// The enrollment data waits here until OnLoad; the flag makes it apply only once.
        /// </summary>
        private ParameterizedEnrollmentInformation _parameterizedEnrollInfo;
        private bool _parameterizedEnrollInfoProvided;
        private string _secret;

        public SetupVm(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings data, IHmacSha1Hasher hasher, IQrCodeScanner qrCodeScanner) : base(services, data)
        {
            _qrCodeScanner = qrCodeScanner;
            _otpGenerator = new OneTimePasswordGenerator(hasher);
            ScanQrCodeCommand = new AsyncRelayCommand(ScanQrCode);
            SetEnterSecretModeCommand = new Command(SetEnterSecretMode);
            SaveSecretCommand = new AsyncRelayCommand(SaveSecretAndNavigate);
        }

        public ICommand SaveSecretCommand { get; }
        public ICommand ScanQrCodeCommand { get; }
        public ICommand SetEnterSecretModeCommand { get; }
        public override string NextSvgPath => "Caltafen.uReset.Authenticator.Images.information.svg";
        public string SecretText => "Save";

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                //To avoid rapid flashes when pressing the Save button
                if (!string.IsNullOrEmpty(_errorMessage) && _errorMessage.Equals(value))
                    return;

                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string Secret
        {
            get => _secret;
            set
            {
                // Removes every space, and Trim then strips any other whitespace at the ends, so
                // "AB CD " becomes "ABCD". A null value throws on Replace.
                _secret = value.Replace(" ", string.Empty).Trim();
                OnPropertyChanged(nameof(Secret));
            }
        }

        public bool IsInEnterSecretMode
        {
            get { return _isInEnterSecretMode; }
            set
            {
                _isInEnterSecretMode = value;
                OnPropertyChanged(nameof(IsInEnterSecretMode));
            }
        }

        private void SetEnterSecretMode()
        {
            IsInEnterSecretMode = true;
        }

        protected override async Task GoBack()
        {
            Tracer.Instance.LogMessage("Moving back from " + GetType().Name);
            await Navigation.Navigate(ViewType.GenerateCodeView);
        }

        protected override async Task GoNext()
        {
            Tracer.Instance.LogMessage("Moving next from " + GetType().Name);
            await Navigation.Navigate(ViewType.EnrollmentInformationView);            
        }

        private async Task SaveSecretAndNavigate()
        {
            Settings.Secret = Secret;

            // The secret is tested through the generator before anything is persisted; on failure
            // the error is shown and navigation does not happen.
            if (!TryGenerateOtpFromSecret(Settings.Secret, out string errorMessage))
            {
                ErrorMessage = errorMessage;
                return; //Don't save a bad secret
            }

            ErrorMessage = string.Empty;
            // Persisted only after generation succeeded; the input field is then cleared.
            IsolatedStoragePersister.Save(Settings);
            Secret = string.Empty;

            await Navigation.Navigate(ViewType.GenerateCodeView);
        }

        private async Task ScanQrCode()
        {
            try
            {
                // Leaves manual-entry mode and clears any earlier error before the scanner opens.
                IsInEnterSecretMode = false;
                ErrorMessage = string.Empty;

                var result = await _qrCodeScanner.ScanAsync();

                // A result that is not a QR code, or has empty text, is reported as unreadable.
                if (!result.IsQrCode || string.IsNullOrEmpty(result.Text))
                {
                    ErrorMessage = "Unable to read the QR-code.";
                    return;
                }

                var qrContent = QrContentParser.Parse(result.Text);

                // A parse result that is null or has no secret gets the same message.
                if (qrContent?.Secret == null)
                {
                    ErrorMessage = "Unable to read the QR-code.";
                    return;
                }

                Secret = qrContent.Secret;
                // A scanned secret is saved at once, with the same validation as manual entry.
                await SaveSecretAndNavigate();
            }
            catch (CameraPermissionException)
            {
                ErrorMessage =
                    "Unable to scan QR-code, grant permission for Caltafen Authenticator to access your device's camera";
            }
        }

        public void SetParameterizedEnrollmentInformation(ParameterizedEnrollmentInformation parameterizedEnrollInfo)
        {
            _parameterizedEnrollInfo = parameterizedEnrollInfo;
            _parameterizedEnrollInfoProvided = true;
            Tracer.Instance.LogMessage("Set the parameterized enrollment info");
        }

        public override void OnLoad()
        {
            Tracer.Instance.LogMessage(GetType().Name + " loading");
            base.OnLoad();
            // The flag is cleared before saving, so later loads do not save again. The save is
            // posted to the main thread instead of being awaited inside OnLoad.
            if (_parameterizedEnrollInfoProvided)
            {
                _parameterizedEnrollInfoProvided = false;
                Secret = _parameterizedEnrollInfo.Secret;
                Device.BeginInvokeOnMainThread(async () => await SaveSecretAndNavigate());
            }

            // Back is offered only when a secret is already stored, because GoBack leads to the
            // code page.
            CanGoBack = !string.IsNullOrEmpty(Settings.Secret);
        }

        /// <summary>
        /// Maps the generator's exceptions to messages. ArgumentNullException is caught first
        /// because it derives from ArgumentException; any other exception becomes "Not a valid
        /// secret".
        /// </summary>
        private bool TryGenerateOtpFromSecret(string secret, out string errorMessage)
        {
            try
            {
                _otpGenerator.GenerateTOTP(secret);
                errorMessage = string.Empty;
                return true;
            }
            catch (ArgumentNullException)
            {
                errorMessage = "The secret cannot be empty";
                return false;
            }
            catch (ArgumentException)
            {
                errorMessage = "The secret contains illegal characters";
                return false;
            }
            catch (Exception)
            {
                errorMessage = "Not a valid secret";
                return false;
            }
        }
    }
}
