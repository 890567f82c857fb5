/*
 * View model for the information page. It shows the app version from the injected provider and two
 * license texts from Resources. Back uses MoveBack, and Next opens the log view. Next stays off
 * until EnableLogViewCommand runs once.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Authenticator
{
    public class InfoVm : AuthenticatorVmBase
    {
        private readonly IVersionProvider _versionProvider;
        public InfoVm(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings data, IVersionProvider versionProvider) : base(services, data)
        {
            _versionProvider = versionProvider;
            EnableLogViewCommand = new AsyncRelayCommand(EnableLogView);
            // The log page is hidden until EnableLogViewCommand turns Next on.
            CanGoNext = false;
        }

        private async Task EnableLogView()
        {
            CanGoNext = true;
            // Yield gives the command an awaited step; its only effect is setting CanGoNext.
            await Task.Yield();
        }

        public override string NextSvgPath => "Caltafen.uReset.Authenticator.Images.circle.svg";
        /// <summary>
        /// The provider is asked again on every read of this property, because nothing here caches
        /// the value.
        /// </summary>
        public string VersionNumber => GetVersionNumber();
        public string VersionString => "Version:";
        public string ZxingLicense => Resources.ZxingLicense;
        public string Base32License => Resources.Base32License;
        
        private string GetVersionNumber()
        {
            return _versionProvider.GetVersion();
        }

        public ICommand EnableLogViewCommand { get; }

        protected override async Task GoBack()
        {
            Tracer.Instance.LogMessage("Moving back from " + GetType().Name);
            // GoNext names a fixed target, LogView, but this method leaves through MoveBack and
            // names no view type.
            await Navigation.MoveBack();
        }

        protected override async Task GoNext()
        {
            Tracer.Instance.LogMessage("Moving next from " + GetType().Name);
            await Navigation.Navigate(ViewType.LogView);            
        }
    }
}
