/*
 * The assembly attribute registers this checker with the Xamarin.Forms dependency service. It
 * reports whether the device has biometric hardware, and it returns warning text when the Android
 * version is below 6.0.
 */
using Android.App;
using Android.OS;
using AndroidX.Biometric;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidFingerprintHardwareChecker))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidFingerprintHardwareChecker : IFingerprintHardwareChecker
    {
        public bool IsFingerprintHardwareAvailable()
        {
            var result = BiometricManager.From(Application.Context).CanAuthenticate(BiometricManager.Authenticators.BiometricWeak);

            // Only the no-hardware code returns false. Other outcomes, such as no enrolled
            // biometrics or hardware that is temporarily unavailable, still count as available.
            if (result == BiometricManager.BiometricErrorNoHardware)
            {
                return false;
            }

            return true;
        }

        public string AdditionalInformation()
        {
            var message = string.Empty;

            // On Android 6.0 (M) and later the result stays an empty string.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                message += "Android 6.0 or later is required for this app to function properly. ";
            }

            return message;
        }
    }
}
