/*
 * Passes the AndroidX biometric prompt's events to shared code, turning Java values into plain
 * .NET ones. The shared callback owns the outcome, and a caller awaits the task of the exposed
 * completion source.
 */
using System;
using System.Threading.Tasks;
using AndroidX.Biometric;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint.Android
{
    /// <summary>
    /// Hands the biometric prompt's events to a CombinedAuthenticationCallback, which completes
    /// TaskCompletionSource with the signature. The negative button and a cancel count as the
    /// user's cancel.
    /// </summary>
    public class BiometricAuthenticationCallback : BiometricPrompt.AuthenticationCallback
    {
        private readonly CombinedAuthenticationCallback _combinedAuthenticationCallback;

        public BiometricAuthenticationCallback(string dataToSign, Action<FingerprintCallbackResult> authCallbackVm)
        {
            // Created before the shared callback, so both objects hold the same source; awaiting
            // this property's task waits for the result the shared callback sets.
            TaskCompletionSource = new TaskCompletionSource<string>();
            _combinedAuthenticationCallback = new CombinedAuthenticationCallback(dataToSign, authCallbackVm, TaskCompletionSource);
        }

        public TaskCompletionSource<string> TaskCompletionSource { get; }

        public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
        {
            // Only these three error codes count as a cancel; every other code goes on as a plain
            // error, and errString may be null, so the message text may be null too.
            var canceledByUser = errorCode == BiometricPrompt.ErrorNegativeButton ||
                                 errorCode == BiometricPrompt.ErrorUserCanceled ||
                                 errorCode == BiometricPrompt.ErrorCanceled;
            _combinedAuthenticationCallback.OnAuthenticationError(canceledByUser, errString?.ToString());
        }

        public override void OnAuthenticationFailed()
        {
            _combinedAuthenticationCallback.OnAuthenticationFailed();
        }

        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            // Needs a prompt started with a CryptoObject that holds a signature; that signature is
            // handed on to sign the data.
            _combinedAuthenticationCallback.OnAuthenticationSucceeded(result.CryptoObject.Signature);
        }
    }
}
