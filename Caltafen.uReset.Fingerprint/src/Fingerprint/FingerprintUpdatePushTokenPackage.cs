/*
 * Serializable contracts for changing a device's push token. The package carries the old token,
 * the new token and the user's id, and the result reports whether the update worked. Both types
 * use private setters, so other code fills them only through constructors or the data contract
 * serializer.
 */
using System;
using System.Runtime.Serialization;

namespace Caltafen.Fingerprint
{
    [DataContract]
    public class FingerprintUpdatePushTokenResult
    {
        [DataMember]
        public bool SuccessfullyUpdatedPushToken { get; private set; }

        public FingerprintUpdatePushTokenResult()
        {

        }

        private FingerprintUpdatePushTokenResult(bool successfullyUpdatedPushToken)
        {
            SuccessfullyUpdatedPushToken = successfullyUpdatedPushToken;
        }

        /// <summary>
        /// The factory methods are the only way to set the flag in code. The public parameterless
        /// constructor leaves it false, which matches a failed result.
        /// </summary>
        public static FingerprintUpdatePushTokenResult CreateSuccessResult()
        {
            return new FingerprintUpdatePushTokenResult(true);
        }

        public static FingerprintUpdatePushTokenResult CreateFailedResult()
        {
            return new FingerprintUpdatePushTokenResult(false);
        }
    }

    [DataContract]
    public class FingerprintUpdatePushTokenPackage
    {
        [DataMember]
        public string OldToken { get; private set; }

        [DataMember]
        public string NewToken { get; private set; }

        [DataMember]
        public Guid UserId { get; private set; }

        public FingerprintUpdatePushTokenPackage() { }

        /// <summary>
        /// All three values are stored as given, with no checks for null or empty tokens.
        /// </summary>
        public FingerprintUpdatePushTokenPackage(string oldToken, string newToken, Guid userId)
        {
            OldToken = oldToken;
            NewToken = newToken;
            UserId = userId;
        }
    }
}
