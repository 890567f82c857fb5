/*
 * Serializable result of fetching enrollment information: a fingerprint enrollment status and the
 * data to sign.
 */
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public class FingerprintEnrollmentInformationResult
    {
        /// <summary>
        /// Status-only form that sets the data to sign to an empty string.
        /// </summary>
        public FingerprintEnrollmentInformationResult(FingerprintEnrollmentStatus status) : this(status, string.Empty)
        {
        }

        public FingerprintEnrollmentInformationResult(FingerprintEnrollmentStatus status, string dataToSign)
        {
            Status = status;
            DataToSign = dataToSign;
        }

        [DataMember]
        public FingerprintEnrollmentStatus Status { get; private set; }

        [DataMember]
        public string DataToSign { get; private set; }
    }
}
