using System;
using System.Collections.Generic;
using System.Linq;
using Caltafen.uReset.Mobile.Services.Interface;
using Xamarin.Forms;
using ZXing.Mobile;

namespace Caltafen.uReset.Mobile.Services
{
    public static class QrCodeScannerOptions
    {
        private const double AspectRatioTolerance = 0.1;

        /// <summary>
        /// The lowest camera resolution whose aspect ratio matches the display's, so the preview is
        /// not stretched; the lowest of all when none matches.
        /// </summary>
        public static CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
            if (availableResolutions == null || availableResolutions.Count == 0)
            {
                return null;
            }

            var byArea = availableResolutions.OrderBy(r => r.Width * r.Height).ToList();
            var deviceSizeProvider = DependencyService.Get<IDeviceSizeProvider>();
            var height = deviceSizeProvider?.GetDeviceHeight() ?? 0;
            var width = deviceSizeProvider?.GetDeviceWidth() ?? 0;
            if (height == 0 || width == 0)
            {
                return byArea[0];
            }

            // Cameras report landscape sizes, so the longer side is compared with the longer side.
            var displayRatio = (double)Math.Max(height, width) / Math.Min(height, width);
            return byArea.FirstOrDefault(r => r.Width > 0 && r.Height > 0 &&
                       Math.Abs((double)Math.Max(r.Width, r.Height) / Math.Min(r.Width, r.Height) - displayRatio) < AspectRatioTolerance)
                   ?? byArea[0];
        }
    }
}
