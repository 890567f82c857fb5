/*
 * Request model for finishing an authentication: the transient user id, the challenge being
 * answered, the client's signature over it, and the device id.
 */
using System;

namespace Caltafen.Fingerprint.Models
{
    public class FingerprintCompleteAuthenticationRequest
    {
        public FingerprintCompleteAuthenticationRequest() { }

        public FingerprintCompleteAuthenticationRequest(Guid transientUserId, string challenge, string clientSignature) 
        {
            TransientUserId = transientUserId;
            Challenge = challenge;
            ClientSignature = clientSignature;
        }

        public Guid TransientUserId { get; set; }
        public string Challenge { get; set; }
        public string ClientSignature { get; set; }
        /// <summary>
        /// DeviceId is not a constructor parameter, so it stays null unless a caller sets it.
        /// </summary>
        public string DeviceId { get; set; }
    }
}
