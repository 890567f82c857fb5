/*
 * Serializable data for completing an authentication: the user proof id and the client signature.
 * Both are set once in the constructor and exposed through private setters.
 */
using System;
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public class FingerprintCompleteAuthenticationData
    {
        public FingerprintCompleteAuthenticationData(Guid userProofId, string clientSignature)
        {
            UserProofId = userProofId;
            ClientSignature = clientSignature;
        }

        [DataMember]
        public Guid UserProofId { get; private set; }

        [DataMember]
        public string ClientSignature { get; private set; }
    }
}
