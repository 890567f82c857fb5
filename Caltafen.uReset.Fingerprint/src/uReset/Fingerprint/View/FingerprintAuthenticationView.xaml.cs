using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint.View
{
    public partial class FingerprintAuthenticationView : ContentPage
    {
        private readonly FingerprintAuthenticationViewModel _vm;

        public FingerprintAuthenticationView(IViewModelResolver<FingerprintSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            _vm = viewModelResolver.GetViewModel(ViewType.FingerprintAuthenticationView) as FingerprintAuthenticationViewModel;
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("Authentication View, Page Lifecycle OnAppearing");
            _vm.OnLoad();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Tracer.Instance.LogMessage("Authentication View, Page Lifecycle OnDisappearing");
            _vm.OnDisappear();
        }

        /// <summary>
        /// The app goes to the background while this page is shown: polling stops.
        /// </summary>
        public void OnSleep()
        {
            _vm.OnDisappear();
        }

        /// <summary>
        /// The app comes back while this page is shown: polling starts again.
        /// </summary>
        public void OnResume()
        {
            _vm.OnLoad();
        }

        public void ForceOnLoad()
        {
            _vm.OnLoad();
        }
    }
}
