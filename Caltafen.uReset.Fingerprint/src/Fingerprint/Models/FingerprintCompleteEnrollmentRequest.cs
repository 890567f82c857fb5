/*
 * Request model for finishing enrollment. It ties a transient user id to the client signature, the
 * encoded public key, the device token, id and name, and the capabilities the app declares.
 */
using System;
using System.Collections.Generic;

namespace Caltafen.Fingerprint.Models
{
    public class FingerprintCompleteEnrollmentRequest
    {
        public FingerprintCompleteEnrollmentRequest() { }

        /// <summary>
        /// Every property is also publicly settable, so the parameterless constructor plus setters
        /// builds the same object. The capabilities collection is stored by reference.
        /// </summary>
        public FingerprintCompleteEnrollmentRequest(Guid transientUserId, string clientSignature, string encodedPublicKey, string deviceToken, string deviceId, string deviceName, IReadOnlyCollection<ApplicationCapability> capabilities)
        {
            TransientUserId = transientUserId;
            ClientSignature = clientSignature;
            EncodedPublicKey = encodedPublicKey;
            DeviceToken = deviceToken;
            DeviceId = deviceId;
            DeviceName = deviceName;
            Capabilities = capabilities;
        }

        public Guid TransientUserId { get; set; }
        public string ClientSignature { get; set; }
        public string EncodedPublicKey { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public IReadOnlyCollection<ApplicationCapability> Capabilities { get; set; }
    }
}
