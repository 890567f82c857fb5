/*
 * Implements key-pair generation and signing without any fingerprint hardware. Each async call
 * waits one second and returns a fixed string, ignoring its arguments, and cancellation does
 * nothing.
 */
using Caltafen.uReset.Mobile.Services;
using System;
using System.Threading.Tasks;

namespace Caltafen.uReset.Fingerprint
{
    public class FakeFingerprintManager : IKeyPairGenerator, ISignatureCreator
    {
        public async Task<string> GenerateKeyPairReturnPublicKeyAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            return "ThisIsTheKeyPairCreated";
        }

        /// <summary>
        /// The callback is never invoked, so a caller gets no fingerprint feedback, only the
        /// returned string.
        /// </summary>
        public async Task<string> CreateSignatureAsync(string dataToSign, Action<FingerprintCallbackResult> fingerprintAuthenticationCallback, bool isAuthenticationSignature)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            return "ThisIsTheSignatureCreated";
        }

        public void CancelFingerprintAuthentication()
        {
        }
    }
}
