namespace Caltafen.uReset.Fingerprint
{
    /// <summary>
    /// The implementation will check if fingerprint hardware is available on a given platform.
    /// </summary>
    public interface IFingerprintHardwareChecker
    {
        /// <summary>
        /// Returns whether or not a fingerprint reader is available on the device
        /// </summary>
        bool IsFingerprintHardwareAvailable();

        /// <summary>
        /// Can return additional information that can be shown to the user instead of the fingerprint button
        /// Empty string or null if no text should be shown instead.
        /// </summary>
        string AdditionalInformation();
    }
}
