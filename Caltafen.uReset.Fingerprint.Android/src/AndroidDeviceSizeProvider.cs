/*
 * Reports the current window size of the main activity in density-independent pixels. Both getters
 * compute the window metrics for the activity, take one side of its bounds in pixels and divide it
 * by the display density.
 */
using Android.Content;
using Android.Views;
using AndroidX.Window.Layout;
using Caltafen.uReset.Mobile.Services.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidDeviceSizeProvider))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidDeviceSizeProvider : IDeviceSizeProvider
    {
        public int GetDeviceHeight()
        {
            var activity = MainActivity.Instance;
            var metrics = WindowMetricsCalculator.Companion.OrCreate.ComputeCurrentWindowMetrics(activity);
            return ConvertPixelsToDp(metrics.Bounds.Height(), activity);
        }

        public int GetDeviceWidth()
        {
            var activity = MainActivity.Instance;
            var metrics = WindowMetricsCalculator.Companion.OrCreate.ComputeCurrentWindowMetrics(activity);
            return ConvertPixelsToDp(metrics.Bounds.Width(), activity);
        }

        private static int ConvertPixelsToDp(float pixelValue, Context context)
        {
            var density = context.Resources.DisplayMetrics.Density;
            // The cast truncates toward zero. For example, 1080 px at density 2.75 is 392.7, which
            // is returned as 392.
            return (int)(pixelValue / density);
        }
    }
}
