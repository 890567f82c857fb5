/*
 * Shares one static completion source that both activities' camera permission callbacks complete.
 */
using System.Threading.Tasks;

namespace Caltafen.uReset.Authenticator
{
    public static class PermissionRequester
    {
        public static TaskCompletionSource<bool> CameraRequestCompletionSource = new TaskCompletionSource<bool>();
    }
}
