/*
 * Request model that opens an authentication for a transient user id and lists the capabilities
 * the app supports, so the server can decide how to challenge it.
 */
using System;
using System.Collections.Generic;

namespace Caltafen.Fingerprint.Models
{
    public class FingerprintStartAuthenticationRequest
    {
        public FingerprintStartAuthenticationRequest() { }

        public FingerprintStartAuthenticationRequest(Guid transientUserId, IReadOnlyCollection<ApplicationCapability> capabilities)
        {
            TransientUserId = transientUserId;
            Capabilities = capabilities;
        }

        public Guid TransientUserId { get; set; }
        public IReadOnlyCollection<ApplicationCapability> Capabilities { get; set; }
    }
}
