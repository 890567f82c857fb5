// Stands in for the ZXing.Net.Mobile package (ZXing.Mobile), which NuGet does not serve: a camera resolution and its selector.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public delegate CameraResolution CameraResolutionSelector(List<CameraResolution> availableResolutions);

    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
