/*
 * Server reply to a start-authentication request: a status, the data the device must sign, and the
 * kind of challenge.
 */
namespace Caltafen.Fingerprint.Models
{
    public class FingerprintStartAuthenticationResponse
    {
        public FingerprintStartAuthenticationResponse() { }

        /// <summary>
        /// Status-only form for replies that carry no challenge: the data to sign becomes an empty
        /// string and the challenge type becomes None.
        /// </summary>
        public FingerprintStartAuthenticationResponse(AuthenticationStatus status) : this(status, string.Empty, ChallengeType.None)
        {
        }

        public FingerprintStartAuthenticationResponse(AuthenticationStatus status, string dataToSign, ChallengeType challengeType)
        {
            Status = status;
            DataToSign = dataToSign;
            ChallengeType = challengeType;
        }

        public AuthenticationStatus Status { get; set; }
        public string DataToSign { get; set; }
        public ChallengeType ChallengeType { get; set; }
    }
}
