/*
 * Turns an SVG embedded resource into an Android ImageView that shows a bitmap of the drawing.
 * OnElementChanged loads the SVG through the control's SvgAssembly and SvgPath. It then sets
 * WidthRequest and HeightRequest from the window size for each image flag that is set, draws the
 * graphic with NGraphics into a bitmap scaled to those requests, and installs a new ImageView as
 * the native control. The flags are checked in a fixed order, so when several are set, the sizes
 * from the last matching block win.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using NGraphics;
using System;
using System.IO;
using Android.Widget;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Fingerprint.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(SvgImage), typeof(SvgImageRenderer))]
namespace Caltafen.uReset.Fingerprint.Android
{
    /// <summary>
    /// Preserve keeps every member of the renderer from being removed by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SvgImageRenderer : ViewRenderer<SvgImage, ImageView>
    {
        private readonly Context _context;

        public SvgImageRenderer(Context context) : base(context)
        {
            _context = context;
        }

        private SvgImage FormsControl => Element;


        public static void Init()
        {
            // HACK HACK HACK: This will force initialization on Android.
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SvgImage> e)
        {
            base.OnElementChanged(e);

            if (FormsControl != null)
            {
                // A missing resource yields a null stream, which is turned into an exception
                // naming the path.
                Stream svgStream = FormsControl.SvgAssembly.GetManifestResourceStream(FormsControl.SvgPath);

                if (svgStream == null)
                    throw new Exception("Error retrieving " + FormsControl.SvgPath +
                                        " make sure Build Action is Embedded Resource");

                // Reads the SVG at 160 dpi, so one SVG unit maps to one dp. Closing the reader closes
                // the resource stream.
                Graphic graphic;
                using (var svgReader = new StreamReader(svgStream))
                    graphic = new SvgReader(svgReader, 160d).Graphic;
                var mainContext = MainActivity.Instance;
                var metrics =
                    AndroidX.Window.Layout.WindowMetricsCalculator.Companion.OrCreate.ComputeCurrentWindowMetrics(
                        mainContext);
                var width = metrics.Bounds.Width();
                var height = metrics.Bounds.Height();

                // Example: 1080 px at density 2.75 gives 392 dp, so the width request is 292 and
                // the height is (int)(392 × 0.064) = 25, derived from the full width, not the
                // reduced one.
                if (FormsControl.IsLazorImage)
                {
                    var dpWidth = ConvertPixelsToDp(width);
                    FormsControl.WidthRequest = dpWidth - 100;
                    var dpHeight = (int) (dpWidth * 0.064);
                    FormsControl.HeightRequest = dpHeight;
                }

                // With 392 dp, the width is 294 and the height 294 × 0.087 = 25.578.
                if (FormsControl.IsLogoImage)
                {
                    var dpWidth = ConvertPixelsToDp(width) * 0.75;
                    FormsControl.WidthRequest = dpWidth;
                    FormsControl.HeightRequest = dpWidth * 0.087;
                }

                // The width is a tenth of the window width in dp, and the height follows the SVG's
                // own height-to-width ratio.
                if (FormsControl.IsMenuImage)
                {
                    var dpWidth = ConvertPixelsToDp(width) * 0.1;
                    FormsControl.WidthRequest = dpWidth;
                    var aspectRatio = graphic.Size.Height / graphic.Size.Width;
                    FormsControl.HeightRequest = dpWidth * aspectRatio;
                }

                if (FormsControl.IsBackgroundImage)
                {
                    // For some reason this needs to be flipped.
                    var dpHeight = ConvertPixelsToDp(height);
                    FormsControl.HeightRequest = dpHeight - 100;
                    var dpWidth = (int) (dpHeight * 0.64);
                    FormsControl.WidthRequest = dpWidth;
                }


                // A request of zero or less, including the unset value -1, falls back to 100
                // before PixelToDP multiplies it by the density, e.g. 100 at 2.75 becomes 275.
                var widthDp = PixelToDP((int) FormsControl.WidthRequest <= 0 ? 100 : (int) FormsControl.WidthRequest);
                var heightDp = PixelToDP((int) FormsControl.HeightRequest <= 0 ? 100 : (int) FormsControl.HeightRequest);

                double scale = 1;
                // The scale fits the graphic to the larger of the two sizes: for widthDp 803 and
                // heightDp 69 it becomes 803 / graphic.Size.Width.
                if (heightDp >= widthDp)
                    scale = heightDp / graphic.Size.Height;
                else
                    scale = widthDp / graphic.Size.Width;

                // The image canvas is created at the graphic's size times the scale, with a
                // transparent background.
                IImageCanvas imageCanvas =
                    new AndroidPlatform().CreateImageCanvas(graphic.Size, scale, true);

                graphic.Draw(imageCanvas);

                BitmapImage bitmapImage = (BitmapImage) imageCanvas.GetImage();

                ImageView image = new ImageView(Context);

                // FitXy stretches the bitmap to the view's bounds without keeping its aspect
                // ratio.
                image.SetScaleType(ImageView.ScaleType.FitXy);
                image.SetImageBitmap(bitmapImage.Bitmap);
                // Each element change installs a freshly created ImageView as the native control.
                SetNativeControl(image);
            }
        }

        private IWindowManager GetWindowManager(Context context)
        {
            return context.GetSystemService("window").JavaCast<IWindowManager>();
        }

        /// <summary>
        /// Divides by the density and truncates, e.g. 1080 px at 2.75 gives 392.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            return (int) (pixelValue / Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Multiplies by the density and adds 0.5, so the cast rounds positive results to the
        /// nearest integer.
        /// </summary>
        private int PixelToDP(int pixel)
        {
            var density = Resources.DisplayMetrics.Density;
            return (int) (pixel * density + 0.5f);
        }
    }
}
