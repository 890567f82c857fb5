/*
 * Immutable request that begins enrollment for a transient user id with the app's capabilities.
 * The properties are get-only and there is no parameterless constructor, so both values are fixed
 * at construction.
 */
using System;
using System.Collections.Generic;

namespace Caltafen.Fingerprint.Models
{
    public class FingerprintStartEnrollmentRequest
    {
        public Guid TransientUserId { get; }
        public IReadOnlyCollection<ApplicationCapability> Capabilities { get; }

        public FingerprintStartEnrollmentRequest(Guid transientUserId, IReadOnlyCollection<ApplicationCapability> capabilities)
        {
            TransientUserId = transientUserId;
            Capabilities = capabilities;
        }
    }
}
