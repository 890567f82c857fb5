/*
 * Builds the fingerprint pages and chooses the page navigation starts from. Initialize and
 * InitializeForEnroll create the information, enrollment, authentication and log views in the base
 * Views collection, all from the same resolver, and each starts a NavigationPage. The two later
 * methods only look up an existing view, so one of the first two must have run before them. Each
 * method records the start view in PageStack and replaces Navigator.
 */
using System.Collections.Generic;
using Caltafen.uReset.Fingerprint.View;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint
{
    public class FingerprintNavigationController : NavigationControllerBase<FingerprintSettings>
    {
        /// <summary>
        /// When Url is null or empty, the start page is enrollment; otherwise it is authentication.
        /// For example, null data makes data?.Url null, so enrollment is chosen.
        /// </summary>
        public override void Initialize(FingerprintSettings data, IViewModelResolver<FingerprintSettings> viewModelResolver)
        {
            Views.Add(ViewType.FingerprintInformationView, new FingerprintInformationView(viewModelResolver));
            Views.Add(ViewType.FingerprintEnrollmentView, new FingerprintEnrollmentView(viewModelResolver));
            Views.Add(ViewType.FingerprintAuthenticationView, new FingerprintAuthenticationView(viewModelResolver));
            Views.Add(ViewType.FingerprintLogView, new FingerprintLogView(viewModelResolver));

            ContentPage startView;

            if (string.IsNullOrEmpty(data?.Url))
            {
                startView = Views[ViewType.FingerprintEnrollmentView];
                PageStack.Add(ViewType.FingerprintEnrollmentView);
            }
            else
            {
                startView = Views[ViewType.FingerprintAuthenticationView];
                PageStack.Add(ViewType.FingerprintAuthenticationView);
            }

            InitialStartPage = startView;
            Navigator = new NavigationPage(startView);
        }

        /// <summary>
        /// Set only by Initialize; the other initializers leave it as it was.
        /// </summary>
        public ContentPage InitialStartPage { get; private set; }

        /// <summary>
        /// The enrollment parameters go to the resolver's enrollment view model before the views
        /// are created. The start page is always enrollment, whatever the settings hold.
        /// </summary>
        public void InitializeForEnroll(FingerprintSettings data, IViewModelResolver<FingerprintSettings> viewModelResolver, ParameterizedEnrollmentInformation parameterizedEnrollInfo)
        {
            var enrollmentViewModel =
                viewModelResolver.GetViewModel(ViewType.FingerprintEnrollmentView) as FingerprintEnrollmentViewModel;
            enrollmentViewModel?.SetParameterizedEnrollmentInformation(parameterizedEnrollInfo);

            Views.Add(ViewType.FingerprintInformationView, new FingerprintInformationView(viewModelResolver));
            Views.Add(ViewType.FingerprintEnrollmentView, new FingerprintEnrollmentView(viewModelResolver));
            Views.Add(ViewType.FingerprintAuthenticationView, new FingerprintAuthenticationView(viewModelResolver));
            Views.Add(ViewType.FingerprintLogView, new FingerprintLogView(viewModelResolver));

            var startView = Views[ViewType.FingerprintEnrollmentView];
            PageStack.Add(ViewType.FingerprintEnrollmentView);

            Navigator = new NavigationPage(startView);
        }

        /// <summary>
        /// Views must already hold the enrollment view. PageStack is replaced rather than appended
        /// to, so earlier history is dropped.
        /// </summary>
        public void InitializeWithParameterizedEnrollmentInformation()
        {
            var startView = Views[ViewType.FingerprintEnrollmentView];

            PageStack = new List<ViewType>
            {
                ViewType.FingerprintEnrollmentView
            };

            Navigator = new NavigationPage(startView);
        }

        /// <summary>
        /// Passes the return URL, browser type and challenge to the authentication view model. It
        /// then restarts navigation at the existing authentication view with a one-entry page
        /// stack.
        /// </summary>
        public void InitializeForAuthentication(IViewModelResolver<FingerprintSettings> viewModelResolver, string returnUrl, string browserType, string challenge)
        {
            var authenticationViewModel =
                viewModelResolver.GetViewModel(ViewType.FingerprintAuthenticationView) as FingerprintAuthenticationViewModel;
            authenticationViewModel?.SetStartedWithCustomUrl(returnUrl, browserType, challenge);

            var startView = Views[ViewType.FingerprintAuthenticationView];

            PageStack = new List<ViewType>
            {
                ViewType.FingerprintAuthenticationView
            };

            Navigator = new NavigationPage(startView);
        }
    }
}
