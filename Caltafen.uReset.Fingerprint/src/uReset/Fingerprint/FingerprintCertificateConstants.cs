/*
 * Holds one shared constant: a key size of 2048.
 */
namespace Caltafen.uReset.Fingerprint
{
    public static class FingerprintCertificateConstants
    {
        public static readonly int KeySize = 2048;
    }
}
