// Stands in for the ZXing.Net.Mobile package (ZXing.Mobile), which NuGet does not serve: the options the project sets.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public CameraResolutionSelector CameraResolutionSelector { get; set; }
    }
}
