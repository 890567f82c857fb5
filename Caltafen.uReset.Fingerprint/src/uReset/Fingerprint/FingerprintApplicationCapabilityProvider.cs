/*
 * Lists the app's supported challenge capabilities. The list holds two entries, number input and
 * QR, and is exposed to callers only as a read-only collection.
 */
using System.Collections.Generic;
using Caltafen.Fingerprint.Models;

namespace Caltafen.uReset.Fingerprint
{
    public static class FingerprintApplicationCapabilityProvider
    {
        public static IReadOnlyCollection<ApplicationCapability> ApplicationCapabilities =
            new List<ApplicationCapability>
            {
                ApplicationCapability.NumberInputChallenge,
                ApplicationCapability.QrChallenge
            };
    }
}
