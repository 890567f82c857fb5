/*
 * Persisted fingerprint settings. Only the three DataMember properties are serialized, and private
 * setters keep them fixed after construction.
 */
using System;
using System.Runtime.Serialization;

namespace Caltafen.uReset.Fingerprint
{
    [DataContract]
    public class FingerprintSettings
    {
        public FingerprintSettings()
        {

        }

        public FingerprintSettings(string url, Guid userId, string devicePushNotificationToken)
        {
            Url = url;
            UserId = userId;
            DevicePushNotificationToken = devicePushNotificationToken;
        }

        [DataMember]
        public string Url { get; private set; }

        [DataMember]
        public Guid UserId { get; private set; }

        [DataMember]
        public string DevicePushNotificationToken { get; private set; }

        /// <summary>
        /// Enrollment is judged from a non-empty Url alone, so a default instance reports not
        /// enrolled.
        /// </summary>
        public bool IsEnrolled()
        {
            return !string.IsNullOrEmpty(Url);
        }

        /// <summary>
        /// Push counts as in use whenever a token is stored, regardless of Url.
        /// </summary>
        public bool UsePushNotification()
        {
            return !string.IsNullOrEmpty(DevicePushNotificationToken);
        }
    }
}
