/*
 * Carries a scan outcome: base URL, user id and push flag, set only through the constructor. The
 * parameterless constructor leaves null, an empty Guid and false.
 */
using System;

namespace Caltafen.uReset.Fingerprint
{
    public class FingerprintScanResult
    {
        public FingerprintScanResult()
        {
        }

        public FingerprintScanResult(string baseUrl, Guid userId, bool usePushAuthentication)
        {
            BaseUrl = baseUrl;
            UserId = userId;
            UsePushAuthentication = usePushAuthentication;
        }

        public string BaseUrl { get; private set; }

        public Guid UserId { get; private set; }

        public bool UsePushAuthentication { get; private set; }
    }
}
