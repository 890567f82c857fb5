/*
 * Holds, grouped by API version, the relative action paths the fingerprint app calls; the
 * enrollment view model joins them to the enrolled base URL with a slash. Each path already
 * carries its v2 prefix, so the base URL is used without one.
 */
namespace Caltafen.uReset.Fingerprint
{
    /// <summary>
    /// The actions of the uReset Fingerprint service; each call goes to Settings.Url + "/" + action.
    /// </summary>
    public static class FingerprintEndpointConstants
    {
        public static class V2
        {
            public static class Actions
            {
                /// <summary>
                /// Start, Complete and Ping actions exist for both enrollment and authentication.
                /// </summary>
                public const string StartEnrollment = "v2/StartEnrollment";
                public const string CompleteEnrollment = "v2/CompleteEnrollment";
                public const string PingEnrollment = "v2/PingEnrollment";
                public const string StartAuthentication = "v2/StartAuthentication";
                public const string CompleteAuthentication = "v2/CompleteAuthentication";
                public const string PingAuthentication = "v2/PingAuthentication";
                public const string RejectAuthenticationSession = "v2/RejectAuthenticationSession";
                public const string UpdatePushToken = "v2/UpdatePushToken";
            }
        }
    }
}
