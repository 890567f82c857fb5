/*
 * Holds two string constants: a key pair name and the signature algorithm name for RSA over
 * SHA-256.
 */
namespace Caltafen.uReset.Fingerprint.Android
{
    public static class AndroidFingerprintConstants
    {
        public const string KeyName = "CaltafenFingerprintKeyPair";
        public const string Sha256WithRsa = "SHA256withRSA";
    }
}
