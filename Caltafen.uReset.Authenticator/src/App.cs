/*
 * Builds the application at startup. It fetches platform services from DependencyService, loads
 * the persisted settings, creates the view-model resolver and the navigation controller, and
 * registers both on the shared MobileApplicationServices singleton that every other member reads
 * back. The controller picks the first page: the setup page for incoming enrollment data,
 * otherwise a page chosen from the stored settings. StartAuthentication and StartEnrollment later
 * point the app at the code page or the setup page, rebuilding the navigation stack unless that
 * page is already showing. When it is already showing, they set a flag that OnResume uses on iOS
 * to force the current page to reload.
 */
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator
{
    public class App : Application
    {
        /// <summary>
        /// Set by StartAuthentication or StartEnrollment when their target page is already current;
        /// on iOS, OnResume clears it and forces that page to reload.
        /// </summary>
        private bool _shouldForceLoad;

        /// <summary>
        /// A null argument means a normal launch; non-null enrollment data sends the app straight
        /// to the setup page.
        /// </summary>
        public App(ParameterizedEnrollmentInformation enrollmentInformation = null)
        {
            // Each service is resolved through DependencyService, so the platform-specific
            // implementations are supplied there.
            var isolatedStoragePersister = DependencyService.Get<IIsolatedStoragePersister<AuthenticatorSettings>>();
            var hmacSha1Hasher = DependencyService.Get<IHmacSha1Hasher>();
            var qrCodeScanner = DependencyService.Get<IQrCodeScanner>();
            var copyToClipboard = DependencyService.Get<ICopyToClipboard>();
            var versionProvider = DependencyService.Get<IVersionProvider>();
            
            // Initialize has to run first, because the next line loads the settings through the
            // persister that it stores on Instance.
            MobileApplicationServices<AuthenticatorSettings>.Initialize(isolatedStoragePersister);
            var settings = MobileApplicationServices<AuthenticatorSettings>.Instance.IsolatedStoragePersister.Load();          
            // The same settings object goes to the resolver and then to the controller, so every
            // view model reads and writes one shared instance.
            var viewModelResolver = new AuthenticatorViewModelResolver(MobileApplicationServices<AuthenticatorSettings>.Instance, settings,hmacSha1Hasher, qrCodeScanner, copyToClipboard, versionProvider);
            var authenticatorNavigationController = new AuthenticatorNavigationController();
            // Enrollment data forces the setup page whether or not a secret is already stored.
            if (enrollmentInformation != null)
            {
                authenticatorNavigationController.InitializeWithParameterizedEnrollmentInformation(settings, viewModelResolver, enrollmentInformation);
            }
            else
            {
                authenticatorNavigationController.Initialize(settings, viewModelResolver);
            }

            // The controller and resolver are registered here, after initialization; the Start
            // methods and OnResume read them back from Instance.
            MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController = authenticatorNavigationController;
            MobileApplicationServices<AuthenticatorSettings>.Instance.ViewModelResolver = viewModelResolver;
            
            var navigationPage = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.GetNavigationPage();
            // Every assignment to MainPage in this class is a NavigationPage, and the casts in the
            // other members rely on that.
            MainPage = navigationPage;

            SetColorsOnTitleBarIfIos(navigationPage);
        }

        /// <summary>
        /// Only iOS gets white bar text; other platforms keep their default bar colours.
        /// </summary>
        private static void SetColorsOnTitleBarIfIos(NavigationPage navigationPage)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                navigationPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            }
        }

        /// <summary>
        /// Brings the code page to the front. The four branches cover every combination of two
        /// tests: whether InitialStartPage is the code page, and whether the code page is currently
        /// shown. When it is shown, only the reload flag is set. Otherwise the controller is
        /// re-initialized on the code page and MainPage is replaced.
        /// </summary>
        public void StartAuthentication()
        {
            Tracer.Instance.LogMessage("Enter StartAuthentication");
            var authenticatorNavigationController = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController as AuthenticatorNavigationController;
            var generateCodeView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.GenerateCodeView];
            var currentMainPage = ((NavigationPage) MainPage).CurrentPage;
            // If the controller is not an AuthenticatorNavigationController, startPage is null and
            // so counts as different from the code page.
            var startPage = authenticatorNavigationController?.InitialStartPage;
            if (startPage != generateCodeView && currentMainPage == generateCodeView)
            {
                Tracer.Instance.LogMessage("App is started on generate code but has been navigated to setup page");
                _shouldForceLoad = true;
            }            
            if (startPage == generateCodeView && currentMainPage == generateCodeView)
            {
                Tracer.Instance.LogMessage("App started on setupPage and is currently on setup page");
                _shouldForceLoad = true;
            }            
            if (startPage == generateCodeView && currentMainPage != generateCodeView)
            {
                Tracer.Instance.LogMessage("App is started on setup page but is currently on another page");
                // Here the code page is the root of the current stack, because InitialStartPage
                // was set together with that stack. MainPage is first moved to a new page rooted
                // at the log view, and then the controller builds a fresh NavigationPage around
                // that same code page.
                var logView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.LogView];
                MainPage = new NavigationPage(logView);
                authenticatorNavigationController?.InitializeForView(ViewType.GenerateCodeView);
                MainPage = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.GetNavigationPage();
            }
            if (startPage != generateCodeView && currentMainPage != generateCodeView)
            {
                Tracer.Instance.LogMessage("App is not started on setup page and is currently on another page");
                authenticatorNavigationController?.InitializeForView(ViewType.GenerateCodeView);
                MainPage = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.GetNavigationPage();
            }
            // MainPage may be a newly built NavigationPage, so the iOS bar colour is applied
            // again.
            SetColorsOnTitleBarIfIos((NavigationPage)MainPage);
            Tracer.Instance.LogMessage("Returns from StartAuthentication");
        }

        /// <summary>
        /// Uses the same four-way logic as StartAuthentication, aimed at the setup page. The
        /// enrollment data is first handed to the setup view model, so that its next OnLoad saves
        /// the secret automatically.
        /// </summary>
        public void StartEnrollment(ParameterizedEnrollmentInformation enrollmentInformation)
        {
            Tracer.Instance.LogMessage("Enter StartEnrollment");
            var setupVm = MobileApplicationServices<AuthenticatorSettings>.Instance.ViewModelResolver.GetViewModel(ViewType.SetupView) as SetupVm;
            // setupVm is null if the resolver's setup entry is not a SetupVm, and then the data is
            // dropped.
            setupVm?.SetParameterizedEnrollmentInformation(enrollmentInformation);
            var authenticatorNavigationController = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController as AuthenticatorNavigationController;
            var setupView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.SetupView];
            var currentMainPage = ((NavigationPage) MainPage).CurrentPage;
            var startPage = authenticatorNavigationController?.InitialStartPage;
            if (startPage != setupView && currentMainPage == setupView)
            {
                Tracer.Instance.LogMessage("App is started on generate code but has been navigated to setup page");
                _shouldForceLoad = true;
            }            
            if (startPage == setupView && currentMainPage == setupView)
            {
                Tracer.Instance.LogMessage("App started on setupPage and is currently on setup page");
                _shouldForceLoad = true;
            }            
            if (startPage == setupView && currentMainPage != setupView)
            {
                Tracer.Instance.LogMessage("App is started on setup page but is currently on another page");
                var logView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.LogView];
                MainPage = new NavigationPage(logView);
                authenticatorNavigationController?.InitializeForView(ViewType.SetupView);
                MainPage = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.GetNavigationPage();
            }
            if (startPage != setupView && currentMainPage != setupView)
            {
                Tracer.Instance.LogMessage("App is not started on setup page and is currently on another page");
                authenticatorNavigationController?.InitializeForView(ViewType.SetupView);
                MainPage = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.GetNavigationPage();
            }
            SetColorsOnTitleBarIfIos((NavigationPage)MainPage);
            Tracer.Instance.LogMessage("Returns from StartEnrollment");
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Acts only on iOS and only after a Start call set the flag. The flag is cleared first, so
        /// one resume triggers at most one forced reload.
        /// </summary>
        protected override void OnResume()
        {
            Tracer.Instance.LogMessage("OnResume in App");
            if (_shouldForceLoad && Device.RuntimePlatform == Device.iOS)
            {                
                _shouldForceLoad = false;
                // The as-casts yield null for views of another type; the equality checks then
                // reload only the view that is current, if either one is.
                var setupSecretView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.SetupView] as SetupSecretView;
                var currentMainPage = ((NavigationPage) MainPage).CurrentPage;
                if (currentMainPage == setupSecretView)
                {
                    setupSecretView?.ForceOnLoad();
                }
                var generateCodeView = MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController.Views[ViewType.GenerateCodeView] as GenerateCodeView;
                if (currentMainPage == generateCodeView)
                {
                    generateCodeView?.ForceOnLoad();
                }
            }
        }
    }
}
