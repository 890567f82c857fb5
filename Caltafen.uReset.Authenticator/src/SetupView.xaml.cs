/*
 * Shows the secret setup page, bound to the resolver's setup view model. It runs that model's
 * `OnLoad` on each appearance and also on demand through `ForceOnLoad`.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltafen.uReset.Authenticator
{
    public partial class SetupSecretView : ContentPage
    {
        readonly SetupVm _authenticatorVm;
        public SetupSecretView(IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            _authenticatorVm = viewModelResolver.GetViewModel(ViewType.SetupView) as SetupVm;
            BindingContext = _authenticatorVm;
            InitializeComponent();
        }

        /// <summary>
        /// Lets callers rerun the load without waiting for the page to appear again.
        /// </summary>
        public void ForceOnLoad()
        {
            Tracer.Instance.LogMessage("SetupSecretView: ForceOnLoad");
            _authenticatorVm.OnLoad();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("SetupSecretView: OnAppearing");
            // Nothing guards against repeats, so a `ForceOnLoad` call plus an appearance runs
            // `OnLoad` twice.
            _authenticatorVm.OnLoad();
        }
    }
}
