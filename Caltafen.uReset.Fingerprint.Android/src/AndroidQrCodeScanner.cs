/*
 * Scans one QR code with the ZXing mobile scanner and returns its text together with a success
 * flag. ScanAsync first awaits CheckCameraPermission. That method requests the camera permission
 * and waits on a completion source stored in the static PermissionRequester, and the wait ends
 * only when that source is completed. If permission is still missing afterwards, it throws
 * CameraPermissionException. Scanner failures become QrCodeScannerException, and a null scan
 * result becomes an empty, unsuccessful result.
 */
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Caltafen.uReset.Mobile.Services;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidQrCodeScanner))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidQrCodeScanner : IQrCodeScanner
    {
        public async Task<QrScanResult> ScanAsync()
        {
            await CheckCameraPermission();

            Result scanResult;
            try
            {
                var scanner = new MobileBarcodeScanner();
                var options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new() { BarcodeFormat.QR_CODE },
                    CameraResolutionSelector = QrCodeScannerOptions.SelectLowestResolutionMatchingDisplayAspectRatio
                };

                scanResult = await scanner.Scan(MainActivity.Instance, options);

                // The caller resumes only after this lifecycle wait completes. Any exception it
                // throws is also converted below.
                await AndroidFingerprintApplicationHelper.WaitToAppIsInCorrectLifecycleState();
            }
            catch (System.Exception)
            {
                // The original exception is discarded, so its message and stack trace are not
                // passed on.
                throw new QrCodeScannerException();
            }

            // Success is true only when the decoded format is QR_CODE. For example, a null result
            // gives ("", false).
            return scanResult == null ? new(string.Empty, false) : new(scanResult.Text, scanResult.BarcodeFormat == BarcodeFormat.QR_CODE);
        }

        private async Task CheckCameraPermission()
        {
            var hasPermission = ContextCompat.CheckSelfPermission(MainActivity.Instance,
                global::Android.Manifest.Permission.Camera);

            if (hasPermission != Permission.Granted)
            {
                // A new source is stored before each request, so the await below waits on this
                // request and not on an earlier, already completed one.
                PermissionRequester.CameraRequestCompletionSource = new TaskCompletionSource<bool>();
                ActivityCompat.RequestPermissions(MainActivity.Instance,
                    new[] { global::Android.Manifest.Permission.Camera },
                    (int)PermissionRequestCode.CameraScan);

                // Because of ConfigureAwait(false), the recheck and the rest of ScanAsync may
                // continue off the UI thread.
                await PermissionRequester.CameraRequestCompletionSource.Task.ConfigureAwait(false);

                // The granted state is read again from the system rather than taken from the
                // task's bool value.
                hasPermission = ContextCompat.CheckSelfPermission(MainActivity.Instance,
                    global::Android.Manifest.Permission.Camera);

                if (hasPermission != Permission.Granted)
                    throw new CameraPermissionException();
            }
        }
    }
}
