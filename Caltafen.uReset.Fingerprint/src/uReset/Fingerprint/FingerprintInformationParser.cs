using System;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint
{
    /// <summary>
    /// Reads the QR-codes and links the uReset web site shows the user.
    /// </summary>
    public static class FingerprintInformationParser
    {
        private const string EnrollmentQrCodePrefix = "caltafenfingerprint://fingerprint";
        private const string AuthenticationQrCodePrefix = "caltafenfingerprint://authenticate";

        /// <summary>
        /// "caltafenfingerprint://fingerprint?stsUrl=...&amp;userId=...&amp;push=1" gives the
        /// service's address ({stsUrl}/Authentication), the user and whether push is asked for.
        /// </summary>
        public static FingerprintScanResult ParseEnrollmentQrCode(string qrCodeText)
        {
            if (!qrCodeText.StartsWith(EnrollmentQrCodePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new EnrollmentQrCodeParserException();
            }

            var queryParameters = UrlParser.GetQueryParameters(qrCodeText);
            queryParameters.TryGetValue("stsUrl", out var stsUrl);
            queryParameters.TryGetValue("userId", out var userId);
            queryParameters.TryGetValue("push", out var push);
            return CreateScanResult(stsUrl, userId, push == "1");
        }

        /// <summary>
        /// An enrollment link carries the same values as the QR-code.
        /// </summary>
        public static FingerprintScanResult CreateScanResult(string stsUrl, string userId, bool usePushAuthentication)
        {
            if (string.IsNullOrWhiteSpace(stsUrl) || !Guid.TryParse(userId, out var userGuid))
            {
                throw new EnrollmentQrCodeParserException();
            }

            return new FingerprintScanResult(stsUrl.TrimEnd('/') + "/Authentication", userGuid, usePushAuthentication);
        }

        /// <summary>
        /// The challenge of "caltafenfingerprint://authenticate?challenge=...".
        /// </summary>
        public static string ParseAuthenticationQrChallenge(string qrCodeText)
        {
            if (!qrCodeText.StartsWith(AuthenticationQrCodePrefix, StringComparison.OrdinalIgnoreCase) ||
                !UrlParser.GetQueryParameters(qrCodeText).TryGetValue("challenge", out var challenge) ||
                string.IsNullOrEmpty(challenge))
            {
                throw new AuthenticationQrCodeParserException();
            }

            return challenge;
        }
    }
}
