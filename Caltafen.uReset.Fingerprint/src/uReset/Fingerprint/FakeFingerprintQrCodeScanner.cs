/*
 * Produces a scan result without a camera. It builds a fixed custom-scheme URL carrying stsUrl and
 * userId query parameters, writes it to the debug output, and returns it flagged true.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint
{
    public class FakeFingerprintQrCodeScanner : IQrCodeScanner
    {
        public async Task<QrScanResult> ScanAsync()
        {
            var fakeUserId = "02d252be-caf0-455a-9d91-5115c847e311";
            var fakeUrlString = "caltafenfingerprint://fingerprint?stsUrl=https://sts-dev.example/uReset.sts&userId=" + fakeUserId;
            Debug.WriteLine("FakeFingerprintQrCodeScanner    " + fakeUrlString);

            var qrScanResult = new QrScanResult(fakeUrlString, true);
            // Task.FromResult is already complete, so awaiting it adds no delay.
            return await Task.FromResult(qrScanResult);
        }
    }
}
