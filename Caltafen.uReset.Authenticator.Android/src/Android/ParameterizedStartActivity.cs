/*
 * Starts the app from a deep link or from an intent carrying extras, and looks for an enrollment
 * secret before loading App. A secret query parameter is read only when the link's host is enroll,
 * and a non-blank secret string extra then overrides it. A non-empty result becomes
 * ParameterizedEnrollmentInformation; otherwise App gets null, as in a normal launch. Camera
 * permission results go to PermissionRequester.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator.Android
{
    /// <summary>
    /// Exported with a browsable filter, so links on the caltafenauthenticator scheme with host
    /// enroll or authenticate open this activity from other apps or a browser.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash",
               ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait,
               Exported = true)]
    [IntentFilter(new[] { global::Android.Content.Intent.ActionView },
        DataScheme = "caltafenauthenticator",
        DataHosts = new[] { "enroll", "authenticate" },        
        Categories = new[] { global::Android.Content.Intent.CategoryDefault, global::Android.Content.Intent.CategoryBrowsable })]
    public class ParameterizedStartActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);
            
            // The ApplicationContext can be null but is required to not be null. Init it manually.
            Forms.Init(this, bundle);
            
            Mobile.Services.Tracer.Instance.LogMessage("The application has been loaded, ParameterizedStart");

            // An empty string means no secret was found, and the final check turns that into a
            // plain launch.
            string secret = string.Empty;
            if (!string.IsNullOrEmpty(Intent.DataString))
            {
                Mobile.Services.Tracer.Instance.LogMessage("Intent data string is not null");
                Mobile.Services.Tracer.Instance.LogMessage("Intent data host: " + Intent.Data.Host);
                // The comparison ignores case, so ENROLL also matches; the authenticate host
                // passes the filter but reads no secret here, so it ends in a plain launch unless
                // an extra supplies one.
                if (Intent.Data.Host.Equals("enroll", StringComparison.OrdinalIgnoreCase))
                {
                    Mobile.Services.Tracer.Instance.LogMessage("extra string: " + Intent.Data.Scheme + "://" + Intent.Data.Host);
                    // Only the secret key of the parsed query is used; if it is absent, secret
                    // stays empty.
                    var queryParameters = Mobile.Services.UrlParser.GetQueryParameters(Intent.DataString);
                    if (queryParameters.ContainsKey("secret"))
                    {
                        secret = queryParameters["secret"];
                    }
                }
            }

            // This is checked after the link, so a non-blank secret extra wins over the link's
            // query value; a whitespace-only extra is ignored and keeps the earlier value.
            var extras = Intent.Extras;
            if (extras != null)
            {
                Mobile.Services.Tracer.Instance.LogMessage("Intent extra is not null");
                string secretExtra = extras.GetString("secret");
                if(!string.IsNullOrWhiteSpace(secretExtra))
                {
                    secret = secretExtra;
                    Mobile.Services.Tracer.Instance.LogMessage("secret received from intent extras");
                }
            }

            // This uses IsNullOrEmpty, while the extra uses IsNullOrWhiteSpace, so a
            // whitespace-only secret from the link still produces enrollment info.
            if (!string.IsNullOrEmpty(secret))
            {
                Mobile.Services.Tracer.Instance.LogMessage("Load app with parameterized enrollment info");
                var parameterizedEnrollmentInfo = new ParameterizedEnrollmentInformation(secret);
                LoadApplication(new App(parameterizedEnrollmentInfo));
            }
            else
            {
                LoadApplication(new App(null));
            }
        }
        private const int RequestCameraId = 0;
        // Android delivers this callback to the activity that made the request, so this activity
        // relays camera results just as MainActivity does.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestCameraId)
            {
                // Obtain permission results.
                if ((grantResults.Length > 0) && (grantResults[0] == Permission.Granted))
                {
                    //permission granted
                    PermissionRequester.CameraRequestCompletionSource.SetResult(true);
                }
                else
                {
                    // permission denied
                    PermissionRequester.CameraRequestCompletionSource.SetResult(false);
                }
            }
        }
    }
}
