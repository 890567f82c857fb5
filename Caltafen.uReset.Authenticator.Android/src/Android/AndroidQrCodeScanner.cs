using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Caltafen.uReset.Authenticator.Android;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

[assembly: Dependency(typeof(AndroidQrCodeScanner))]
namespace Caltafen.uReset.Authenticator.Android
{
    public class AndroidQrCodeScanner : IQrCodeScanner
    {
        /// <summary>
        /// Scans with the camera of the activity on screen; throws CameraPermissionException when
        /// camera access is refused. A cancelled scan gives an empty text that is not a QR code.
        /// </summary>
        public async Task<QrScanResult> ScanAsync()
        {
            var activity = (Activity)Forms.Context;
            await CheckCameraPermission(activity);

            var scanner = new MobileBarcodeScanner();
            var options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                CameraResolutionSelector = QrCodeScannerOptions.SelectLowestResolutionMatchingDisplayAspectRatio
            };
            var scanResult = await scanner.Scan(activity, options);

            return scanResult == null ? new QrScanResult(string.Empty, false) : new QrScanResult(scanResult.Text, scanResult.BarcodeFormat == BarcodeFormat.QR_CODE);
        }

        /// <summary>
        /// Asks for the camera only when it is not granted yet; the activity's
        /// OnRequestPermissionsResult completes the request.
        /// </summary>
        private static async Task CheckCameraPermission(Activity activity)
        {
            if (ContextCompat.CheckSelfPermission(activity, global::Android.Manifest.Permission.Camera) == Permission.Granted)
            {
                return;
            }

            PermissionRequester.CameraRequestCompletionSource = new TaskCompletionSource<bool>();
            ActivityCompat.RequestPermissions(activity, new[] { global::Android.Manifest.Permission.Camera }, 0);

            if (!await PermissionRequester.CameraRequestCompletionSource.Task)
            {
                throw new CameraPermissionException();
            }
        }
    }
}
