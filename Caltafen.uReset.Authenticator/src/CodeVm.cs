/*
 * View model for the code page. Once loaded with a stored secret, it polls every 100 ms and raises
 * change notices for the code, the progress ring and the copy notice. Code computes a new one-time
 * password only when the time interval or the secret changes. The timer runs until PageDisappear
 * clears its flag, and without a secret OnLoad sends the user to setup. Codes are shown in groups
 * of three characters and can be copied to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator
{
    public class CodeVm : AuthenticatorVmBase
    {
        private readonly ICopyToClipboard _copyToClipboard;
        private readonly OneTimePasswordGenerator _oneTimePasswordGenerator;
        private bool _isTimerActive;
        /// <summary>
        /// _lastCode, _lastInterval and _currentSecret cache the last generated code and the
        /// interval and secret it was made for; _secret holds the trimmed secret read at load.
        /// </summary>
        private string _lastCode;
        private int _lastInterval;
        private string _secret;
        private string _currentSecret;
        /// <summary>
        /// MinValue keeps WasCodeCopiedRecently false until the first copy.
        /// </summary>
        private DateTime _codeCopyTime = DateTime.MinValue;
        private readonly TimeSpan _copyNotificationTtl = TimeSpan.FromSeconds(3);

        public CodeVm(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings data,
            IHmacSha1Hasher hmacSha1Hasher, ICopyToClipboard copyToClipboard) : base(services, data)
        {
            _copyToClipboard = copyToClipboard;
            _oneTimePasswordGenerator = new OneTimePasswordGenerator(hmacSha1Hasher);
            CopyCodeCommand = new Command(CopyCode);
            CanGoBack = false;
        }

        public ICommand CopyCodeCommand { get; }

        public override string NextSvgPath => "Caltafen.uReset.Authenticator.Images.settings.svg";
        public string CircleSvgPath => "Caltafen.uReset.Authenticator.Images.circle.svg";
        /// <summary>
        /// Stays true for 3 seconds after a copy; Tick re-raises it every 100 ms, so the notice
        /// hides itself afterwards.
        /// </summary>
        public bool WasCodeCopiedRecently => DateTime.Now - _codeCopyTime <= _copyNotificationTtl;

        public string Code
        {
            get
            {
                // An empty secret yields an empty code, and the generator is not called.
                if (string.IsNullOrEmpty(_secret))
                {
                    return string.Empty;
                }

                var interval = OneTimePasswordGenerator.GetTimeIntervalIndex();
                // Regenerates only on a new interval index or a changed secret; the ticks in
                // between reuse _lastCode. On the first read _currentSecret is still null, so a
                // code is generated even if the index equals the initial 0.
                if (interval != _lastInterval || _currentSecret != _secret)
                {
                    var oneTimePassword = _oneTimePasswordGenerator.GenerateTOTP(_secret);
                    _currentSecret = _secret;
                    _lastInterval = interval;
                    _lastCode = oneTimePassword;
                    return FormatCode(oneTimePassword);
                }
                return FormatCode(_lastCode);
            }
        }

        public double PartOfIntervalEllapsed => OneTimePasswordGenerator.GetPartOfIntervalEllapsed();

        protected override async System.Threading.Tasks.Task GoNext()
        {
            Tracer.Instance.LogMessage("Moving next from " + GetType().Name);            
            await Navigation.Navigate(ViewType.SetupView);
        }

        private void CopyCode()
        {
            // Copies the formatted code, spaces included.
            _copyToClipboard.CopyStringToClipboard(Code);
            _codeCopyTime = DateTime.Now;
            Tracer.Instance.LogMessage("Code was copied to the clipboard");
        }

        private string GetTrimmedSecret()
        {
            var secret = Settings.Secret;
            // Removes every space, so "AB CD" becomes "ABCD".
            return string.IsNullOrEmpty(secret) ? string.Empty : secret.Replace(" ", string.Empty);
        }

        public override void OnLoad()
        {
            base.OnLoad();
            Tracer.Instance.LogMessage("Loading " + GetType().Name);
            // The flag prevents a second timer from starting when the page loads again while one
            // is still running.
            if (!_isTimerActive)
            {
                Tracer.Instance.LogMessage("Starting tick timer");
                var trimmedSecret = GetTrimmedSecret();
                if (string.IsNullOrEmpty(trimmedSecret))
                {
                    Tracer.Instance.LogMessage("No secret exists, navigation to setup page");
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Navigation.Navigate(ViewType.SetupView));
                }
                else
                {
                    // The secret is captured only here, so a newly saved secret is picked up on
                    // the first load after the timer has stopped.
                    _secret = trimmedSecret;                    
                    _isTimerActive = true;
                    // Ticks every 100 ms so the progress circle moves smoothly. The timer stops at
                    // its first tick after PageDisappear clears _isTimerActive.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), Tick);
                }
            }
        }

        private bool Tick()
        {
            OnPropertyChanged(nameof(PartOfIntervalEllapsed));
            OnPropertyChanged(nameof(Code));
            OnPropertyChanged(nameof(WasCodeCopiedRecently));
            // Returning false stops the Device timer.
            return _isTimerActive;
        }

        public void PageDisappear()
        {
            _isTimerActive = false;
        }
        /// <summary>
        /// For example, "123456" becomes "123 456" and "1234567" becomes "123 456 7".
        /// </summary>
        private static string FormatCode(string code)
        {
            return string.Join(" ", GetStringChunks(code, 3));
        }
        private static IEnumerable<string> GetStringChunks(string s, int chunkSize)
        {
            for (var i = 0; i < s.Length; i += chunkSize)
            {
                // Math.Min shortens the last chunk when the length is not a multiple of the chunk
                // size.
                yield return s.Substring(i, Math.Min(chunkSize, s.Length - i));
            }
        }
    }
}
