/*
 * Closes the app by finishing the shared main activity and removing its task, after logging the
 * step; neither argument affects what happens.
 */
using Caltafen.uReset.Mobile.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidApplicationCloser))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidApplicationCloser : IApplicationCloser
    {
        public void CloseApplication(string url, string browserType)
        {
            Tracer.Instance.LogMessage("Close the appliation");
            MainActivity.Instance.FinishAndRemoveTask();
        }
    }
}
