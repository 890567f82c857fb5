using Xamarin.Forms;

namespace Caltafen.uReset.Fingerprint.View
{
    public static class ViewHelper
    {
        /// <summary>
        /// Lays the loading layout over the whole screen, given in device-independent units.
        /// </summary>
        public static void LayoutLoadingLayout(VisualElement loadingLayout, int height, int width)
        {
            loadingLayout.Layout(new Rectangle(0, 0, width, height));
        }
    }
}
