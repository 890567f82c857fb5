/*
 * Starts the Forms app on Android and routes deep links whose host is enroll or authenticate into
 * it. OnCreate publishes the activity through a static Instance that the platform services read,
 * then swaps to the main theme and hooks an unhandled-exception handler. It checks Google Play
 * Services, creates a notification channel, starts Firebase and Forms, builds the App from the
 * launch intent and finally logs the Firebase messaging token. Because launch mode is SingleTop,
 * later links can reach the running App through OnNewIntent. Link parameters come from intent
 * extras and the URI query string, and the camera permission answer completes a shared
 * TaskCompletionSource.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms;
using Firebase;
using Firebase.Messaging;
using Java.Lang;
using Caltafen.uReset.Mobile.Services;
using Exception = System.Exception;
using Application = Android.App.Application;
using Platform = Xamarin.Essentials.Platform;
using PlatformAppCompatActivity = Xamarin.Forms.Platform.Android.FormsAppCompatActivity;

namespace Caltafen.uReset.Fingerprint.Android
{
    [Activity(Theme = "@style/Theme.Splash",
        MainLauncher = true,
        Name = "com.dalnovik.fingerprint.mainActivity",
        NoHistory = false,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] {Intent.ActionView},
        DataHosts = new[] {"enroll", "authenticate"},
        DataScheme = "caltafenfingerprint",
        Categories = new[] {Intent.CategoryDefault, Intent.CategoryBrowsable})]
    public class MainActivity : PlatformAppCompatActivity
    {
        // Set in OnCreate and read by the other platform classes for the current activity; it is
        // null until the first OnCreate runs.
        internal static PlatformAppCompatActivity Instance;

        // Ensures that HandleException logs and switches to the log view only once; later
        // exceptions are still marked handled but otherwise ignored.
        private bool _isHandled;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            switch (requestCode)
            {
                // Only the camera scan request code is handled. An empty result array, as Android
                // sends when a request is interrupted, counts as denied.
                case (int)PermissionRequestCode.CameraScan:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                        {
                            // TrySetResult means only the first answer on this source counts; any
                            // later result for the same source is ignored.
                            PermissionRequester.CameraRequestCompletionSource.TrySetResult(true);
                        }
                        else
                        {
                            PermissionRequester.CameraRequestCompletionSource.TrySetResult(false);
                        }
                        break;
                    }
            }
        }

        // Because the method is async void, the Firebase token fetch after the await finishes
        // after OnCreate has already returned.
        protected override async void OnCreate(Bundle bundle)
        {
            Log.Verbose("Caltafen", "Main application has started");
            Tracer.Instance.LogMessage("***************************");
            Tracer.Instance.LogMessage("The application is started");
            Tracer.Instance.LogMessage("***************************");

            // Set before base.OnCreate and Forms initialisation so that services resolved while
            // the App loads can reach the activity.
            Instance = this;
            // The main theme replaces the splash theme before base.OnCreate, so the activity is
            // set up with it.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);
            AndroidEnvironment.UnhandledExceptionRaiser += HandleException;

            // Calls Finish when Play Services cannot be installed; the rest of OnCreate still
            // runs.
            IsPlayServicesAvailable();

            var fingerprintNotificationChannel = new FingerprintNotificationChannel(this);
            fingerprintNotificationChannel.CreateNotificationChannel();
            Tracer.Instance.LogMessage("Created Fingerprint Notfication Channel.");
            Tracer.Instance.LogMessage("Setting up firebase");

            FirebaseApp.InitializeApp(this);

            Forms.Init(this, bundle);
            SvgImageRenderer.Init();
            LoadApplication();

            Tracer.Instance.LogMessage("The application has been loaded from MainActivity");

            // The token is fetched only when Firebase initialisation produced at least one app;
            // any failure is logged and swallowed.
            if (FirebaseApp.GetApps(ApplicationContext).Count > 0)
            {
                try
                {
                    var token = await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.Object>();
                    var message = $"FirebaseInstanceId.Instance.Token {token}";
                    Tracer.Instance.LogMessage(message);
                    Log.Verbose("Caltafen", message);
                }
                catch (Exception ex)
                {
                    var errorMessage = "Firebase was unable to fetch token, " + ex;
                    Tracer.Instance.LogMessage(errorMessage);
                    Log.Verbose("Caltafen", errorMessage);
                }
            }
        }

        // With SingleTop, a link opened while this activity is on top arrives here instead of
        // creating a new activity; the Intent property still holds the original launch intent.
        protected override void OnNewIntent(Intent intent)
        {
            if (IsStartedFromLink(intent))
            {
                Tracer.Instance.LogMessage("The application was already running when it was opened from a link");

                // Current is null if Forms has not loaded an App yet, and the link is then
                // dropped.
                var app = (App)Xamarin.Forms.Application.Current;
                if (app == null)
                {
                    return;
                }

                // Authentication is tested before enrollment, and hosts are compared
                // case-insensitively, so "Authenticate" also matches.
                if (IsStartedForAuthentication(intent))
                {
                    Tracer.Instance.LogMessage("Resolve information for authentication");
                    var (returnUrl, browserType, challenge) = GetAuthenticationInformation(intent);
                    app.StartAuthenticate(returnUrl, browserType, challenge);
                }
                else if (IsStartedForEnroll(intent))
                {
                    Tracer.Instance.LogMessage("Resolve information for enrollment");
                    // Can be null when stsUrl or userId is missing; it is passed to
                    // StartEnrollment as it is.
                    var enrollmentInformation = CreateParameterizedEnrollmentInformation(intent);
                    app.StartEnrollment(enrollmentInformation);
                }
            }
        }

        // Chooses the App constructor arguments from the launch intent: either enrollment info or
        // the authentication triple, with a flag that is true for either kind of link and false
        // for a start from the icon.
        private void LoadApplication()
        {
            if (IsStartedForAuthentication(Intent))
            {
                Tracer.Instance.LogMessage("The application is started from a link, resolve information for authentication.");
                var (returnUrl, browserType, challenge) = GetAuthenticationInformation(Intent);
                LoadApplication(new App(null, true, returnUrl, browserType, challenge));
            }
            else if (IsStartedForEnroll(Intent))
            {
                Tracer.Instance.LogMessage("The application is started from a link, resolve information for enrollment.");
                var parameterizedEnrollmentInformation = CreateParameterizedEnrollmentInformation(Intent);
                LoadApplication(new App(parameterizedEnrollmentInformation, true, null, null, null));
            }
            else
            {
                Tracer.Instance.LogMessage("The application is started from pressing the icon");
                LoadApplication(new App(null, false, null, null, null));
            }
        }

        private static bool IsStartedFromLink(Intent intent)
        {
            return IsStartedForAuthentication(intent) || IsStartedForEnroll(intent);
        }

        private static bool IsStartedForAuthentication(Intent intent)
        {
            return (intent.Data != null) && intent.Data.Host.Equals("authenticate", System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsStartedForEnroll(Intent intent)
        {
            return (intent.Data != null) && intent.Data.Host.Equals("enroll", System.StringComparison.OrdinalIgnoreCase);
        }

        private static (string returnUrl, string browserType, string challenge) GetAuthenticationInformation(Intent intent)
        {
            // Extras win only when they carry a non-empty returnUrl, and then all three values
            // come from them, with missing keys giving empty strings. Otherwise every value is
            // read from the URI query; for example, a query with returnUrl and challenge but no
            // browserType yields a null browserType.
            var fromExtras = intent.Extras;
            if (fromExtras != null)
            {
                var returnUrl = GetStringFromExtra(fromExtras, "returnUrl");
                var browserType = GetStringFromExtra(fromExtras, "browserType");
                var challenge = GetStringFromExtra(fromExtras, "challenge");
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    return (returnUrl, browserType, challenge);
                }
            }
            
            var queryParameters = UrlParser.GetQueryParameters(intent.DataString);
            queryParameters.TryGetValue("browserType", out var browser);
            queryParameters.TryGetValue("returnUrl", out var url);
            queryParameters.TryGetValue("challenge", out var stringChallenge);

            return (url, browser, stringChallenge);
        }

        // Returns null unless both stsUrl and userId are non-empty. Extras, when present,
        // overwrite the query values they hold.
        private static ParameterizedEnrollmentInformation CreateParameterizedEnrollmentInformation(Intent intent)
        {
            var stsUrl = string.Empty;
            var userId = string.Empty;
            var usePushNotification = false;
            var returnUrl = string.Empty;
            var browserType = string.Empty;

            // The query string is read only for links with the enroll host. push becomes true only
            // when it parses to exactly 1, so "true" or "2" leave it false.
            if (!string.IsNullOrEmpty(intent.DataString) && (intent.Data.Host.Equals("enroll", System.StringComparison.OrdinalIgnoreCase)))
            {

                Tracer.Instance.LogMessage("extra string: " + intent.DataString);
                Tracer.Instance.LogMessage($"extra string: {intent.Data}");

                var queryParameters = UrlParser.GetQueryParameters(intent.DataString);
                queryParameters.TryGetValue("stsUrl", out stsUrl);
                queryParameters.TryGetValue("userId", out userId);
                queryParameters.TryGetValue("browserType", out browserType);
                queryParameters.TryGetValue("returnUrl", out returnUrl);

                if (queryParameters.TryGetValue("push", out var usePushNotificationString) &&
                    int.TryParse(usePushNotificationString, out var usePush))
                {
                    usePushNotification = usePush == 1;
                }
            }

            var extras = intent.Extras;
            if (extras != null)
            {
                Tracer.Instance.LogMessage("Intent extra is not null");

                // A bundle with no enrollment keys keeps the values read from the query string.
                stsUrl = GetStringFromExtra(extras, "stsUrl", stsUrl);
                userId = GetStringFromExtra(extras, "userId", userId);
                returnUrl = GetStringFromExtra(extras, "returnUrl", returnUrl);
                browserType = GetStringFromExtra(extras, "browserType", browserType);

                // A push value in the extras overrides the query value only when it parses as an
                // integer; any other text leaves the earlier value unchanged.
                var usePushString = extras.GetString("push");
                if (!string.IsNullOrWhiteSpace(usePushString))
                {
                    Tracer.Instance.LogMessage("usePushNotification: " + usePushString);
                    if (int.TryParse(usePushString, out var usePush))
                    {
                        usePushNotification = usePush == 1;
                    }
                }
            }

            // Example: if stsUrl is present but userId is absent from both the query and the
            // extras, the result is null.
            if (!string.IsNullOrEmpty(stsUrl) && !string.IsNullOrEmpty(userId))
            {
                return new ParameterizedEnrollmentInformation(stsUrl, userId, returnUrl, browserType, usePushNotification);
            }

            return null;
        }

        // Null and whitespace values both come back as the fallback, an empty string unless given.
        private static string GetStringFromExtra(Bundle extras, string type, string fallback = "")
        {
            var value = extras.GetString(type);
            if (!string.IsNullOrWhiteSpace(value))
            {
                Tracer.Instance.LogMessage(type + ": " + value);
                return value;
            }

            return fallback;
        }

        private void GetIntentFromPushNotification()
        {
            // Logs every extra of the launch intent at debug level; Bundle.GetString gives null
            // for values that are not strings.
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Log.Debug("PushNotification.Firebase", "Key: " + key + ", Value:" + value);
                }
            }
        }

        private void IsPlayServicesAvailable()
        {
            // Returns nothing. A result that the user can resolve is only logged, while any other
            // failure finishes the activity.
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            Tracer.Instance.LogMessage($"Result when checking if Google Play Services is available '{resultCode}'");

            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Tracer.Instance.LogMessage("User has to install Google Play Services");
                    return;
                }

                Tracer.Instance.LogMessage("User can not install Google Play Services, this device is not supported");
                Finish();
            }
        }

        private void HandleException(object sender, RaiseThrowableEventArgs args)
        {
            // Marking every unhandled Java throwable as handled keeps the process alive. Only the
            // first one is logged with its stack trace and switches the App to its log view.
            args.Handled = true;

            if (_isHandled)
            {
                return;
            }

            Tracer.Instance.LogMessage(args.Exception.Message);
            Tracer.Instance.LogMessage(args.Exception.StackTrace);

            var currentApp = Xamarin.Forms.Application.Current as App;
            currentApp?.ToLogView();
            _isHandled = true;
        }
    }
}
