/*
 * Backs the log page: resolves and binds its view model, hides the navigation bar and calls OnLoad
 * on every appearance.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint.View
{
    public partial class FingerprintLogView : ContentPage
    {
        private readonly FingerprintLogViewModel _vm;

        public FingerprintLogView(IViewModelResolver<FingerprintSettings> viewModelResolver)
        {
            InitializeComponent();
            // The as cast gives null for any other view model type, making OnLoad throw.
            _vm = viewModelResolver.GetViewModel(ViewType.FingerprintLogView) as FingerprintLogViewModel;
            BindingContext = _vm;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnLoad();
        }
    }
}
