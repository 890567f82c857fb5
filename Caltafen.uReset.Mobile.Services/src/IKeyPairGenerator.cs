using System.Threading.Tasks;

namespace Caltafen.uReset.Mobile.Services
{
    public interface IKeyPairGenerator
    {
        /// <summary>
        /// Makes the device's key pair and returns its public key, base64 encoded.
        /// </summary>
        Task<string> GenerateKeyPairReturnPublicKeyAsync();
    }
}
