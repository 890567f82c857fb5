/*
 * Immutable bundle of enrollment parameters: the sts URL and user id as strings, an optional
 * return URL and browser type, and the push flag.
 */
namespace Caltafen.uReset.Fingerprint
{
    public class ParameterizedEnrollmentInformation
    {
        /// <summary>
        /// Chains to the full constructor with empty strings, not null, for the return URL and
        /// browser type, so this overload never leaves them null.
        /// </summary>
        public ParameterizedEnrollmentInformation(string stsUrl, string userId, bool usePushNotification)
            : this(stsUrl, userId, string.Empty, string.Empty, usePushNotification)
        {
            
        }

        public ParameterizedEnrollmentInformation(string stsUrl, string userId, string returnUrl, string appOpendedFromBrowserType, bool usePushNotification)
        {
            StsUrl = stsUrl;
            UserId = userId;
            ReturnUrl = returnUrl;
            AppOpendedFromBrowserType = appOpendedFromBrowserType;
            UsePushNotification = usePushNotification;
        }
        public string StsUrl { get; private set; }

        public string UserId { get; private set; }

        public string ReturnUrl { get; private set; } 
        
        public string AppOpendedFromBrowserType { get; private set; }

        public bool UsePushNotification { get; private set; }

    }
}
