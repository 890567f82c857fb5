/*
 * Backs the log page. On each load it copies the tracer's accumulated log text into LogMessage. It
 * then queues a main-thread request to the push provider and turns the answer into a display line.
 * Both values are snapshots taken at load, and nothing refreshes them while the page stays open.
 * The back command writes a trace line and pops the page.
 */
namespace Caltafen.uReset.Fingerprint
{
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Caltafen.uReset.Mobile.Services;
    using Caltafen.uReset.Mobile.Services.Interface;

    /// <summary>
    /// View model for the log page: the tracer's log and the device's push token, as they are
    /// when the page loads.
    /// </summary>
    public class FingerprintLogViewModel : ViewModelBase<FingerprintSettings>
    {
        private readonly IPushNotificationProvider _pushNotificationProvider;
        private string _logMessage;
        private string _pushNotificationToken;

        public FingerprintLogViewModel(MobileApplicationServices<FingerprintSettings> services, FingerprintSettings data, IPushNotificationProvider pushNotificationProvider)
            : base(services, data)
        {
            this._pushNotificationProvider = pushNotificationProvider;
            this.BackCommand = new AsyncRelayCommand(this.GoBack);
        }

        public ICommand BackCommand { get; }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public string BackSvgPath => "Caltafen.uReset.Fingerprint.Images.back.svg";

        public string LogMessage
        {
            get
            {
                return this._logMessage;
            }

            private set
            {
                if (this._logMessage != value)
                {
                    this._logMessage = value;
                    OnPropertyChanged(nameof(this.LogMessage));
                }
            }
        }

        public string PushNotificationToken
        {
            get
            {
                return this._pushNotificationToken;
            }

            private set
            {
                if (this._pushNotificationToken != value)
                {
                    this._pushNotificationToken = value;
                    OnPropertyChanged(nameof(this.PushNotificationToken));
                }
            }
        }

        public override void OnLoad()
        {
            base.OnLoad();
            // Read once per load, so log lines written later appear only after the page loads
            // again.
            this.LogMessage = Tracer.Instance.PrintLogMessages;
            // The fetch is queued and not awaited, so OnLoad returns at once and
            // PushNotificationToken is filled in afterwards.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await this.LoadPushNotificationToken());
        }

        private async Task LoadPushNotificationToken()
        {
            var token = await this._pushNotificationProvider.GetPushNotificationToken();
            // A null or empty token becomes the fixed notice; a token "abc" shows as "Push token:
            // abc".
            this.PushNotificationToken = string.IsNullOrEmpty(token) ? "Push notifications are not enabled" : "Push token: " + token;
        }

        private async Task GoBack()
        {
            Tracer.Instance.LogMessage("Moving back from " + GetType().Name);
            await this.Navigation.MoveBack();
        }
    }
}
