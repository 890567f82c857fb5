/*
 * Response model reporting whether the push token was updated. The parameterless constructor
 * leaves the flag false.
 */
namespace Caltafen.Fingerprint.Models
{
    public class FingerprintUpdatePushTokenResponse
    {
        public FingerprintUpdatePushTokenResponse() { }

        public FingerprintUpdatePushTokenResponse(bool successfullyUpdatedPushToken)
        {
            SuccessfullyUpdatedPushToken = successfullyUpdatedPushToken;
        }

        public bool SuccessfullyUpdatedPushToken { get; set; }
    }
}
