/*
 * Serializable data for completing enrollment: the user proof id, the client signature, the
 * encoded public key and the device token. The constructor sets all four, and the private setters
 * keep them read-only to other code.
 */
using System;
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public class FingerprintCompleteEnrollmentData
    {
        public FingerprintCompleteEnrollmentData(Guid userProofId, string clientSignature, string encodedPublicKey, string deviceToken)
        {
            UserProofId = userProofId;
            ClientSignature = clientSignature;
            EncodedPublicKey = encodedPublicKey;
            DeviceToken = deviceToken;
        }

        [DataMember]
        public Guid UserProofId { get; private set; }

        [DataMember]
        public string ClientSignature { get; private set; }

        [DataMember]
        public string EncodedPublicKey { get; private set; }

        [DataMember]
        public string DeviceToken { get; private set; }
    }
}
