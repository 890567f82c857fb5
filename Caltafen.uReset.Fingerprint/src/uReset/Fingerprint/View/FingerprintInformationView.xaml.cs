/*
 * Builds the information page without a navigation bar and binds it to the view model the resolver
 * gives for FingerprintInformationView; appearing only writes a trace line and calls no load on
 * that view model.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint.View
{
    public partial class FingerprintInformationView : ContentPage
    {
        public FingerprintInformationView(IViewModelResolver<FingerprintSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            BindingContext = viewModelResolver.GetViewModel(ViewType.FingerprintInformationView) as FingerprintInformationViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("Information View, Page Lifecycle OnAppearing");
        }
    }
}
