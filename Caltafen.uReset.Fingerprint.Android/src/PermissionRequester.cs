/*
 * Holds one shared TaskCompletionSource that MainActivity completes with the camera permission
 * answer.
 */
using System.Threading.Tasks;

namespace Caltafen.uReset.Fingerprint.Android
{
    public static class PermissionRequester
    {
        public static TaskCompletionSource<bool> CameraRequestCompletionSource = new TaskCompletionSource<bool>();
    }
}
