/*
 * Puts text on the Android system clipboard as a plain-text clip, replacing the clip it held;
 * shared code reaches it through ICopyToClipboard.
 */
using Android.Content;
using Caltafen.uReset.Authenticator.Android;
using Xamarin.Forms;

[assembly: Dependency(typeof(AndroidCopyToClipboard))]
namespace Caltafen.uReset.Authenticator.Android
{
    public class AndroidCopyToClipboard : ICopyToClipboard
    {
        public void CopyStringToClipboard(string text)
        {
            var clipboard = (ClipboardManager)global::Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText("Caltafen Authenticator code", text);
        }
    }
}
