/*
 * Backs the information page: it shows the version text from the injected provider, pops back,
 * opens the fingerprint log page, and switches on a flag the page binds to. The flag starts false,
 * and only EnableLogViewCommand changes it, always to true. So once the log entry is enabled it
 * stays enabled for the life of this view model. Each navigation step writes a trace line before
 * it moves.
 */
namespace Caltafen.uReset.Fingerprint
{
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Caltafen.uReset.Mobile.Services;

    /// <summary>
    /// View model for the information page: the version, and the log page, hidden until the
    /// version is tapped.
    /// </summary>
    public class FingerprintInformationViewModel : ViewModelBase<FingerprintSettings>
    {
        private readonly IVersionProvider _versionProvider;
        private bool _isLogViewEnabled;

        public FingerprintInformationViewModel(MobileApplicationServices<FingerprintSettings> services, FingerprintSettings data, IVersionProvider versionProvider)
            : base(services, data)
        {
            this._versionProvider = versionProvider;
            this.EnableLogViewCommand = new AsyncRelayCommand(this.EnableLogView);
            this.BackCommand = new AsyncRelayCommand(this.GoBack);
            this.LogViewCommand = new AsyncRelayCommand(this.GoToLogView);
        }

        public ICommand EnableLogViewCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand LogViewCommand { get; }

        public Assembly SvgAssembly => typeof(App).GetTypeInfo().Assembly;

        public string BackSvgPath => "Caltafen.uReset.Fingerprint.Images.back.svg";

        public string LogSvgPath => "Caltafen.uReset.Fingerprint.Images.DarkThumb.svg";

        public string VersionString => "Version:";

        /// <summary>
        /// The provider is asked again on every read; nothing is cached here.
        /// </summary>
        public string VersionNumber => this._versionProvider.GetVersion();

        public bool IsLogViewEnabled
        {
            get
            {
                return this._isLogViewEnabled;
            }

            private set
            {
                // A notice is raised only on a real change, so running the enable command twice
                // notifies once.
                if (this._isLogViewEnabled != value)
                {
                    this._isLogViewEnabled = value;
                    OnPropertyChanged(nameof(this.IsLogViewEnabled));
                }
            }
        }

        private async Task EnableLogView()
        {
            // The flag is set before the yield, so bound views update before the command's task
            // completes.
            this.IsLogViewEnabled = true;
            await Task.Yield();
        }

        private async Task GoBack()
        {
            Tracer.Instance.LogMessage("Moving back from " + GetType().Name);
            await this.Navigation.MoveBack();
        }

        private async Task GoToLogView()
        {
            Tracer.Instance.LogMessage("Moving next from " + GetType().Name);
            await this.Navigation.Navigate(ViewType.FingerprintLogView);
        }
    }
}
