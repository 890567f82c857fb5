/*
 * View model for the log page: each load copies the tracer's collected log text into LogMessage,
 * and the page offers only back navigation.
 */
using System.Threading.Tasks;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Authenticator
{
    public class LogVm : AuthenticatorVmBase
    {
        private string _logMessage;
        public LogVm(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings data) : base(services, data)
        {
            CanGoNext = false;
        }

        /// <summary>
        /// The private setter raises a change notice only when the text actually differs.
        /// </summary>
        public string LogMessage
        {
            get { return _logMessage; }
            private set
            {
                if (_logMessage != value)
                {
                    _logMessage = value;
                    OnPropertyChanged(nameof(LogMessage));
                }
            }
        }

        public override void OnLoad()
        {
            base.OnLoad();
            Tracer.Instance.LogMessage("Loading " + GetType().Name);
            // The text is a snapshot taken at load; messages logged later appear only after the
            // next load.
            LogMessage = Tracer.Instance.PrintLogMessages;
        }

        /// <summary>
        /// Uses MoveBack instead of navigating to a fixed view, unlike the GoBack of the setup view
        /// model.
        /// </summary>
        protected override async Task GoBack()
        {
            Tracer.Instance.LogMessage("Moving back from " + GetType().Name);
            await Navigation.MoveBack();
        }
    }
}
