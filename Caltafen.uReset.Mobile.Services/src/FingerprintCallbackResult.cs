/*
 * Holds a status, an error message and a remaining try count, each set once through the
 * constructors and read-only afterwards.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public enum FingerprintAuthenticationCallbackStatus
    {
        NotAuthenticated,
        Success,
        Failed,
        Error
    }

    /// <summary>
    /// One event of the fingerprint prompt, as the signature creator reports it to the view model.
    /// </summary>
    public class FingerprintCallbackResult
    {
        /// <summary>
        /// Delegates to the three-argument constructor with an empty message, so results built here
        /// have ErrorMessage "" rather than null.
        /// </summary>
        public FingerprintCallbackResult(FingerprintAuthenticationCallbackStatus status, int numberOfTriesLeft)
            : this(status, string.Empty, numberOfTriesLeft)
        {
        }

        public FingerprintCallbackResult(FingerprintAuthenticationCallbackStatus status, string errorMessage, int numberOfTriesLeft)
        {
            Status = status;
            ErrorMessage = errorMessage;
            NumberOfTriesLeft = numberOfTriesLeft;
        }

        public FingerprintAuthenticationCallbackStatus Status { get; }

        /// <summary>
        /// Passed through unchanged from the constructor; the class applies no limits to it.
        /// </summary>
        public int NumberOfTriesLeft { get; }

        public string ErrorMessage { get; }
    }
}
