/*
 * Polls the main activity's lifecycle state until it is Resumed, so that biometric authentication
 * starts only on a resumed activity. It waits 100 ms between checks, logs each state it sees, and
 * returns false once the retry limit is passed.
 */
using System.Threading.Tasks;
using AndroidX.Lifecycle;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint.Android
{
    public static class AndroidFingerprintApplicationHelper
    {
        private const int RetryCounter = 20;
        private const int DelayInMs = 100;

        public static async Task<bool> WaitToAppIsInCorrectLifecycleState()
        {
            var lifecycleState = GetLifecycleState();
            Tracer.Instance.LogMessage(
                $"Android - Lifecycle state: {lifecycleState}, have to be '{Lifecycle.State.Resumed}' in order to start Biometrics authentication.");

            var numberOfTries = 0;
            while (lifecycleState != Lifecycle.State.Resumed)
            {
                // The count is checked before it is incremented. That allows up to 21 waits of 100
                // ms, about 2.1 s, before false is returned.
                if (numberOfTries > RetryCounter)
                {
                    return false;
                }

                await Task.Delay(DelayInMs);
                lifecycleState = GetLifecycleState();
                Tracer.Instance.LogMessage($"Android - Lifecycle state: {lifecycleState}");
                numberOfTries++;
            }

            return true;
        }

        private static Lifecycle.State GetLifecycleState()
        {
            return MainActivity.Instance.Lifecycle.CurrentState;
        }
    }
}
