/*
 * Hosts the log page, which is bound to the resolver's log view model. Each time the page appears,
 * it logs and then asks that model to load.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltafen.uReset.Authenticator
{
    public partial class AuthenticatorLogView : ContentPage
    {
        readonly LogVm _vm;
        public AuthenticatorLogView(IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            _vm = viewModelResolver.GetViewModel(ViewType.LogView) as LogVm;
            BindingContext = _vm;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Tracer.Instance.LogMessage("AuthenticatorLogView: OnAppearing");
            base.OnAppearing();
            // This runs on every appearance rather than once in the constructor, so the model
            // reloads whenever the page is shown again.
            _vm.OnLoad();
        }
    }
}
