// Stands in for ZXing.Net.Mobile's Android scanner: the phone's camera, which reads what the user says it sees.
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public Task<Result> Scan(Context context, MobileBarcodeScanningOptions options) => Phone.Current.Scan(options);
    }
}
