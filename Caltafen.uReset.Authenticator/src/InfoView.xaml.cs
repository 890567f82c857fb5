/*
 * Builds a page with no navigation bar, bound to the view model the resolver returns for the
 * enrollment information type. When the page appears it only logs.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltafen.uReset.Authenticator
{
    public partial class InformationView : ContentPage
    {
        InfoVm _vm;
        public InformationView(IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The `as` cast leaves `_vm` null if the resolver returns another type.
            _vm = viewModelResolver.GetViewModel(ViewType.EnrollmentInformationView) as InfoVm;
            BindingContext = _vm;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("InformationView: OnAppearing");
        }
    }
}
