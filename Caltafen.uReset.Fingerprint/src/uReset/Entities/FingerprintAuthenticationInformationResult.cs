/*
 * Serializable result of fetching authentication information: a fingerprint authentication status
 * and the data to sign.
 */
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public class FingerprintAuthenticationInformationResult
    {
        /// <summary>
        /// Status-only form that sets the data to sign to an empty string, so results built this
        /// way never carry null there.
        /// </summary>
        public FingerprintAuthenticationInformationResult(FingerprintAuthenticationStatus status) : this(status, string.Empty)
        {
        }

        public FingerprintAuthenticationInformationResult(FingerprintAuthenticationStatus status, string dataToSign)
        {
            Status = status;
            DataToSign = dataToSign;
        }

        [DataMember]
        public FingerprintAuthenticationStatus Status { get; private set; }

        [DataMember]
        public string DataToSign { get; private set; }
    }
}
