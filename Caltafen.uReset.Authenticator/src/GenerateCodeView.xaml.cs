/*
 * Code-behind for the page resolved as ViewType.GenerateCodeView. It gets its CodeVm from the
 * resolver, binds it, and maps the page's appear and disappear events to the view model's OnLoad
 * and PageDisappear, logging each step.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator
{
    public partial class GenerateCodeView : ContentPage
    {
        readonly CodeVm _vm;
        public GenerateCodeView(IViewModelResolver<AuthenticatorSettings> viewModelResolver)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The resolver must return a CodeVm for this view type; with as, any other type leaves
            // _vm null.
            _vm = viewModelResolver.GetViewModel(ViewType.GenerateCodeView) as CodeVm;
            BindingContext = _vm;
            InitializeComponent();
        }

        /// <summary>
        /// Lets a caller reload without the page appearing again.
        /// </summary>
        public void ForceOnLoad()
        {
            Tracer.Instance.LogMessage("GenerateCodeView: ForceOnLoad");
            _vm.OnLoad();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Tracer.Instance.LogMessage("GenerateCodeView: OnAppearing");
            _vm.OnLoad();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Tracer.Instance.LogMessage("GenerateCodeView: OnDisappearing");
            _vm.PageDisappear();
        }
    }
}
