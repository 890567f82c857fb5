using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Authenticator
{
    /// <summary>
    /// Reads the secret of an otpauth QR code, e.g. "otpauth://totp/Caltafen:user?secret=JBSWY3DPEHPK3PXP".
    /// </summary>
    public static class QrContentParser
    {
        public static QrContent Parse(string text)
        {
            UrlParser.GetQueryParameters(text).TryGetValue("secret", out var secret);
            return new QrContent(secret);
        }
    }

    public class QrContent
    {
        public QrContent(string secret)
        {
            Secret = secret;
        }

        /// <summary>
        /// Null when the text holds no secret.
        /// </summary>
        public string Secret { get; }
    }
}
