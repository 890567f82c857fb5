/*
 * Sets up and steers the fingerprint app's pages. The constructor pulls platform services from the
 * dependency service, registers the settings persister in the shared MobileApplicationServices
 * singleton, and migrates an old base URL if needed. It then builds the view model resolver and
 * navigation controller and stores both in that singleton. StartAuthenticate and StartEnrollment
 * hand incoming link data to a view model and rebuild the navigation stack, or set
 * _shouldForceLoad when the target page is already shown. The lifecycle handlers read that flag on
 * resume, and on Android they also forward sleep and resume to the authentication view.
 */
using System;
using System.Text.RegularExpressions;
using Caltafen.uReset.Fingerprint.View;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Mobile.Services.Interface;
using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint
{
	public class App : Application
	{
		/// <summary>
		/// Set by StartAuthenticate or StartEnrollment when the target page is already on screen.
		/// It is cleared in OnResume when it triggers a forced reload of that page.
		/// </summary>
		private bool _shouldForceLoad;
	
		/// <summary>
		/// The optional arguments pick the start. Enrollment info sends startup into
		/// InitializeForEnroll, and startedWithCustomUrl hands the return URL, browser type and
		/// challenge to the authentication view model.
		/// </summary>
		public App(ParameterizedEnrollmentInformation parameterizedEnrollInfo = null, bool startedWithCustomUrl = false, string returnUrl = null, string appOpenedFromBrowserType = null, string challenge = null)
		{
			// Platform implementations are resolved from the Xamarin dependency service and passed
			// to the services singleton or to the view model resolver below.
			var persister = DependencyService.Get<IIsolatedStoragePersister<FingerprintSettings>>();
			var qrCodeScanner = DependencyService.Get<IQrCodeScanner>();
			var versionProvider = DependencyService.Get<IVersionProvider>();
			var keyPairGenerator = DependencyService.Get<IKeyPairGenerator>();
			var signatureCreator = DependencyService.Get<ISignatureCreator>();
			var webApiClient = DependencyService.Get<IWebApiClient>();
			var certificatePinningPersister = DependencyService.Get<ICertifcatePinningPersister>();
			var appCloser = DependencyService.Get<IApplicationCloser>();
			var fingerprintHardwareChecker = DependencyService.Get<IFingerprintHardwareChecker>();
			var pushNotificationProvider = DependencyService.Get<IPushNotificationProvider>();

			// Initialize global property for use on the whole device for this application
			MobileApplicationServices<FingerprintSettings>.Initialize(persister);
			// Settings are read here once; the resolver built below receives this first copy.
			var settings = MobileApplicationServices<FingerprintSettings>.Instance.IsolatedStoragePersister.Load();

			IViewModelResolver<FingerprintSettings> viewModelResolver = new FingerprintViewModelResolver(
				MobileApplicationServices<FingerprintSettings>.Instance, settings,
				qrCodeScanner, versionProvider, keyPairGenerator, signatureCreator, webApiClient, certificatePinningPersister,
				appCloser, fingerprintHardwareChecker, pushNotificationProvider
			);

			var navigationController = new FingerprintNavigationController();
						
			// A migrated URL has already been saved with its new value, so settings are reloaded
			// to pick it up before the navigation controller is initialized.
			if (MigrateBaseUrl(settings, persister))
			{
				Tracer.Instance.LogMessage("Reloading enrollment settings after migration!");

				settings = MobileApplicationServices<FingerprintSettings>.Instance.IsolatedStoragePersister.Load();
			}

			// Without enrollment info, the controller is initialized from settings alone; with it,
			// InitializeForEnroll also receives that info.
			if (parameterizedEnrollInfo == null)
			{
				navigationController.Initialize(settings, viewModelResolver);
			}
			else
			{
				navigationController.InitializeForEnroll(settings, viewModelResolver, parameterizedEnrollInfo);
			}

			if (startedWithCustomUrl)
			{
				
				// The view model comes straight from the resolver. If it is not a
				// FingerprintAuthenticationViewModel, the as-cast gives null and the link data is
				// dropped.
				var viewModel = viewModelResolver.GetViewModel(ViewType.FingerprintAuthenticationView) as FingerprintAuthenticationViewModel;
				viewModel?.SetStartedWithCustomUrl(returnUrl, appOpenedFromBrowserType, challenge);
			}
			
			// Both are stored in the singleton so that StartAuthenticate, StartEnrollment,
			// ToLogView and the lifecycle handlers reach the same controller and resolver later.
			MobileApplicationServices<FingerprintSettings>.Instance.NavigationController = navigationController;
			MobileApplicationServices<FingerprintSettings>.Instance.ViewModelResolver = viewModelResolver;

			var mainPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.GetNavigationPage();			
			MainPage = mainPage;	
			
			// On iOS the navigation bar text is set to white. The same step is repeated wherever
			// MainPage is replaced.
			if (Device.RuntimePlatform == Device.iOS)
				MainPage.SetValue(NavigationPage.BarTextColorProperty, Xamarin.Forms.Color.White);
		}

		/// <summary>
		/// Rewrites a base URL ending in /fingerprint so it ends in /Authentication, and saves it
		/// with the existing user id and push token. It returns true only when it saved. Null
		/// settings, blank URLs and other endings return false. For example, a URL ending in
		/// /api/FINGERPRINT ends in /api/Authentication afterwards.
		/// </summary>
		private static bool MigrateBaseUrl(FingerprintSettings settings, IIsolatedStoragePersister<FingerprintSettings> isolatedStoragePersister)
		{
			if (string.IsNullOrWhiteSpace(settings?.Url)) return false;

			var url = settings.Url;

			Tracer.Instance.LogMessage("Current base url: " + url);

			// Only the trailing "/fingerprint" is replaced, regardless of case.
			if (!url.ToLower().EndsWith("/fingerprint")) return false;
			
			// The $ anchor limits the replacement to the end, so an earlier /fingerprint segment
			// in the path is kept.
			var newUrl = Regex.Replace(url, "/fingerprint$", "/Authentication", RegexOptions.IgnoreCase);

			Tracer.Instance.LogMessage("Migrating base url from: " + settings.Url + " to: " + newUrl);

			isolatedStoragePersister.Save(new FingerprintSettings(newUrl, settings.UserId, settings.DevicePushNotificationToken));

			return true;
		}

		/// <summary>
		/// Replaces the whole navigation stack with a new navigation page rooted at the log view.
		/// </summary>
		public void ToLogView()
		{
			var page = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.Views[ViewType.FingerprintLogView];
			
			MainPage = new NavigationPage(page);
		}

		/// <summary>
		/// Entry point for an authentication link while the app is running. It passes the link data
		/// to the authentication view model. It then compares both the page the controller first
		/// started on and the page now shown against the authentication page. If the authentication
		/// page is current, the flag asks OnResume to reload it; otherwise the controller is
		/// reinitialized for authentication and its navigation page becomes MainPage.
		/// </summary>
		public void StartAuthenticate(string returnUrl, string appOpenedFromBrowserType, string challenge)
		{
			var viewModel = MobileApplicationServices<FingerprintSettings>.Instance.ViewModelResolver
					.GetViewModel(ViewType.FingerprintAuthenticationView) as FingerprintAuthenticationViewModel;

			viewModel?.SetStartedWithCustomUrl(returnUrl, appOpenedFromBrowserType, challenge);

			var controller = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController as FingerprintNavigationController;
			var viewModelResolver = MobileApplicationServices<FingerprintSettings>.Instance.ViewModelResolver;
			var authenticationPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.Views[ViewType.FingerprintAuthenticationView];
            // MainPage must be a NavigationPage here; any other page type makes this cast throw
            // InvalidCastException.
            var currentPage = ((NavigationPage) MainPage).CurrentPage;
			var authenticationStartPage = controller?.InitialStartPage;

			// Both inner checks set the flag, so together they set it whenever the authentication
			// page is current and the view model does not report StartedWithCustomUrl. They differ
			// only in the log message.
			if (viewModel != null && !viewModel.StartedWithCustomUrl)
			{
				if (authenticationStartPage != authenticationPage && currentPage == authenticationPage)
				{
					Tracer.Instance.LogMessage("App is started on different page but has been navigated to authentication");
					_shouldForceLoad = true;
				}
				if(authenticationStartPage == authenticationPage && currentPage == authenticationPage)
				{
					Tracer.Instance.LogMessage("App started on authentication page and is currently on it");
					_shouldForceLoad = true;
				}
			}

			// The log view is set as MainPage before reinitializing, and the controller's new
			// navigation page then replaces it.
			if (authenticationStartPage == authenticationPage && currentPage != authenticationPage)
			{
				Tracer.Instance.LogMessage("App was started on authentication page but is currently on another page");
				var page = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.Views[ViewType.FingerprintLogView];
				MainPage = new NavigationPage(page);
				controller?.InitializeForAuthentication(viewModelResolver, returnUrl, appOpenedFromBrowserType, challenge);

				MainPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.GetNavigationPage();
			}

			// If the cast above gave a null controller, nothing is reinitialized, but MainPage is
			// still rebuilt from the stored navigation controller.
			if (authenticationStartPage != authenticationPage && currentPage != authenticationPage)
			{
				Tracer.Instance.LogMessage("App is not started on authentication page and is currently on another page");

				controller?.InitializeForAuthentication(viewModelResolver, returnUrl, appOpenedFromBrowserType, challenge);
				MainPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.GetNavigationPage();
			}


			if (Device.RuntimePlatform == Device.iOS)
				MainPage.SetValue(NavigationPage.BarTextColorProperty, Xamarin.Forms.Color.White);
		}

		/// <summary>
		/// Applies the same page checks as StartAuthenticate to an enrollment link. The info goes
		/// to the enrollment view model, and the controller is reinitialized unless the enrollment
		/// page is already current.
		/// </summary>
		public void StartEnrollment(ParameterizedEnrollmentInformation info)
		{
			var viewModel = MobileApplicationServices<FingerprintSettings>.Instance.ViewModelResolver
                .GetViewModel(ViewType.FingerprintEnrollmentView) as FingerprintEnrollmentViewModel;

			viewModel?.SetParameterizedEnrollmentInformation(info);

			var controller = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController as FingerprintNavigationController;
			var enrollmentPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.Views[ViewType.FingerprintEnrollmentView];
            var currentPage = ((NavigationPage)MainPage).CurrentPage;
			var enrollmentStartPage = controller?.InitialStartPage;

			if (viewModel != null && !viewModel.StartedWithParameterizedEnrollInfo)
			{
				if (enrollmentStartPage != enrollmentPage && currentPage == enrollmentPage)
				{
					Tracer.Instance.LogMessage("App is started on different page but has been navigated to setup / enrollment page");
					_shouldForceLoad = true;
				}
				if (enrollmentStartPage == enrollmentPage && currentPage == enrollmentPage)
				{
					Tracer.Instance.LogMessage("App started on setup / enrollment page and is currently on it");
                    _shouldForceLoad = true;
				}
			}

			if (enrollmentStartPage == enrollmentPage && currentPage != enrollmentPage)
            {
                Tracer.Instance.LogMessage("App is started on setup page but is currently on another page");
                var page = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.Views[ViewType.FingerprintLogView];
				
                MainPage = new NavigationPage(page);
                // This call takes no arguments; the enrollment info reaches the flow only through
                // the view model set above.
                controller?.InitializeWithParameterizedEnrollmentInformation();

                MainPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.GetNavigationPage();
            }

            if (enrollmentStartPage != enrollmentPage && currentPage != enrollmentPage)
            {
                Tracer.Instance.LogMessage("App is not started on setup page and is currently on another page");
                controller?.InitializeWithParameterizedEnrollmentInformation();

				MainPage = MobileApplicationServices<FingerprintSettings>.Instance.NavigationController.GetNavigationPage();
            }
            
			if (Device.RuntimePlatform == Device.iOS)
				MainPage.SetValue(NavigationPage.BarTextColorProperty, Xamarin.Forms.Color.White);
		}
		
		#region XamarinMonitoringLifecylcleHandlers

		protected override void OnStart()
		{
			Tracer.Instance.LogMessage("OnStart in App");
		}

		/// <summary>
		/// Only Android forwards sleep, and only when the authentication view is the current page.
		/// </summary>
		protected override void OnSleep()
		{
		    Tracer.Instance.LogMessage("OnSleep in App");

		    if (Device.RuntimePlatform == Device.Android)
		    {
		        var authenticationView = MobileApplicationServices<FingerprintSettings>.Instance.
                    NavigationController.Views[ViewType.FingerprintAuthenticationView] as FingerprintAuthenticationView;
                var currentPage = ((NavigationPage) MainPage).CurrentPage;
                if (currentPage == authenticationView && authenticationView != null)
                {
                    Tracer.Instance.LogMessage("OnSleep in Authentication View on Android");
                    authenticationView.OnSleep();
                }
		    }
		}

		/// <summary>
		/// On iOS a pending forced load is used once. The enrollment view reloads if it is current;
		/// otherwise the authentication view reloads if it is current, and the return skips the
		/// rest after an enrollment reload.
		/// </summary>
		protected override void OnResume()
		{
			Tracer.Instance.LogMessage("OnResume in App");

            if (_shouldForceLoad && Device.RuntimePlatform == Device.iOS)
            {
                // The flag is cleared before the page checks, so it is spent even when neither
                // view is current.
                _shouldForceLoad = false;

                var enrollmentView = MobileApplicationServices<FingerprintSettings>.Instance.
                    NavigationController.Views[ViewType.FingerprintEnrollmentView] as FingerprintEnrollmentView;
                var currentPage = ((NavigationPage)MainPage).CurrentPage;
                if (currentPage == enrollmentView)
                {
                    enrollmentView?.ForceOnLoad();
					return;	
                }

                var authenticationView = MobileApplicationServices<FingerprintSettings>.Instance
                    .NavigationController.Views[ViewType.FingerprintAuthenticationView] as FingerprintAuthenticationView;
                if (currentPage == authenticationView)
                {
                    authenticationView?.ForceOnLoad();
                }
            }
			
		    // On Android the authentication view gets OnResume rather than a forced load. Here the
		    // flag is consumed only when the enrollment view is current.
		    if (Device.RuntimePlatform == Device.Android)
		    {
		        var authenticationView = MobileApplicationServices<FingerprintSettings>.Instance.
		            NavigationController.Views[ViewType.FingerprintAuthenticationView] as FingerprintAuthenticationView;
		        var currentPage = ((NavigationPage) MainPage).CurrentPage;
		        if (currentPage == authenticationView && authenticationView != null)
		        {
		            Tracer.Instance.LogMessage("OnResume in Authentication View on Android");
		            authenticationView.OnResume();
		        }

		        var enrollmentView = MobileApplicationServices<FingerprintSettings>.Instance.
		            NavigationController.Views[ViewType.FingerprintEnrollmentView] as FingerprintEnrollmentView;
                // Cleared before reloading, as on iOS, so the forced load happens once per link.
                if (_shouldForceLoad && currentPage == enrollmentView)
                {
                    _shouldForceLoad = false;
                    enrollmentView.ForceOnLoad();
		        }
		    }
		}
		#endregion
	}
}
