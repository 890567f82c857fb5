/*
 * Declares an asynchronous scan whose result holds the text that was read and whether it was a QR
 * code.
 */
using System.Threading.Tasks;

namespace Caltafen.uReset.Mobile.Services
{
    public interface IQrCodeScanner
    {
        Task<QrScanResult> ScanAsync();
    }

    public class QrScanResult
    {
        public QrScanResult(string text, bool isQrCode)
        {
            Text = text;
            IsQrCode = isQrCode;
        }

        public string Text { get; }

        public bool IsQrCode { get; }
    }
}
