using System;
using System.Threading.Tasks;

namespace Caltafen.uReset.Mobile.Services
{
    public interface ISignatureCreator
    {
        /// <summary>
        /// Signs the data with the device's key once the user is authenticated, reporting each
        /// attempt through the callback; returns the signature, base64 encoded.
        /// </summary>
        Task<string> CreateSignatureAsync(string dataToSign, Action<FingerprintCallbackResult> authCallbackVm, bool isAuthenticationSignature);

        void CancelFingerprintAuthentication();
    }
}
