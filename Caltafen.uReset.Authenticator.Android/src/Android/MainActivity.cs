/*
 * Launches the app normally: it stores itself in Instance, swaps the splash theme for the main
 * one, starts Xamarin.Forms and loads App without enrollment data, then passes the camera
 * permission answer to PermissionRequester's shared completion source.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Caltafen.uReset.Authenticator.Android
{
    [Activity(Icon = "@drawable/AuthenticatorIcon", Theme = "@style/Theme.Splash", MainLauncher = true, Name = "com.caltafensoft.authenticator.mainActivity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public partial class MainActivity : FormsApplicationActivity
    {
        /// <summary>
        /// Null until OnCreate first runs; afterwards refers to the most recently created
        /// MainActivity.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            Mobile.Services.Tracer.Instance.LogMessage("Creating MainActivity");
            Instance = this;
            // Applied before base.OnCreate so the splash theme from the attribute is replaced
            // before the window content is built.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);
            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
            Forms.Init(this, bundle);
            
            LoadApplication(new App(null));
        }

        private const int RequestCameraId = 0;
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Other request codes are ignored and leave the completion source pending; an empty
            // result array counts as denied.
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
