/*
 * Server reply to a start-enrollment request: an enrollment status and the data the device must
 * sign.
 */
namespace Caltafen.Fingerprint.Models
{
    public class FingerprintStartEnrollmentResponse
    {
        public FingerprintStartEnrollmentResponse() { }

        /// <summary>
        /// Status-only form: the data to sign becomes an empty string rather than null.
        /// </summary>
        public FingerprintStartEnrollmentResponse(EnrollmentStatus status) : this(status, string.Empty)
        {
        }

        public FingerprintStartEnrollmentResponse(EnrollmentStatus status, string dataToSign)
        {
            Status = status;
            DataToSign = dataToSign;
        }

        public EnrollmentStatus Status { get; set; }
        public string DataToSign { get; set; }
    }
}
