using Android.Runtime;

namespace Caltafen.uReset.Authenticator.Android
{
    public partial class MainActivity
    {
        /// <summary>
        /// Keeps the app running after an unhandled exception; the log page shows what happened.
        /// </summary>
        private void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
        {
            e.Handled = true;
            Mobile.Services.Tracer.Instance.LogMessage(e.Exception.Message);
            Mobile.Services.Tracer.Instance.LogMessage(e.Exception.StackTrace);
        }
    }
}
