/*
 * Clipboard access for shared code; the Android project registers the implementation.
 */
namespace Caltafen.uReset.Authenticator
{
    public interface ICopyToClipboard
    {
        void CopyStringToClipboard(string text);
    }
}
