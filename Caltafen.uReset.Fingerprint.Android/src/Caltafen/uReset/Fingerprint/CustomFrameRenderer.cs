/*
 * Sizes each frame from the current window width and paints a vertical multi-stop gradient behind
 * its children. OnElementChanged reads the window bounds through MainActivity.Instance, converts
 * the width to dp and sets a height 0.064 times that width. DispatchDraw then fills the whole
 * canvas with the gradient before the children are drawn.
 */
using Android.Content;
using Android.Graphics;
using Caltafen.uReset.Fingerprint.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(ContentView), typeof(Caltafen.uReset.Fingerprint.CustomFrameRenderer))]
namespace Caltafen.uReset.Fingerprint
{
    public class CustomFrameRenderer : FrameRenderer
    {
        private readonly Context _context;

        public CustomFrameRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // The gradient runs from y = 0 to the canvas height, with stops at 0, about 1.16%,
            // about 1.81% and the end of that span; Clamp repeats the edge colours outside it.
            LinearGradient linearGradient = new LinearGradient(0, 0, 0, canvas.Height,
                new[]
                {
                    Color.ParseColor("#000000FF").ToArgb(), Color.ParseColor("#D945FE00").ToArgb(),
                    Color.ParseColor("#B345FD00").ToArgb(),
                    Color.ParseColor("#0044F800").ToArgb()
                },
                new[]
                {
                    0, 0.0116379f, 0.0181034f, 1
                },
                Shader.TileMode.Clamp);
            Paint backgroundPaint = new Paint {Dither = true};
            backgroundPaint.SetShader(linearGradient);
            // DrawPaint covers the entire canvas, so it must come before base.DispatchDraw for the
            // children to appear on top.
            canvas.DrawPaint(backgroundPaint);
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (Element != null)
            {
                var mainContext = MainActivity.Instance;
                var metrics =
                    AndroidX.Window.Layout.WindowMetricsCalculator.Companion.OrCreate.ComputeCurrentWindowMetrics(
                        mainContext);



                // Example: a window 1080 px wide at density 2.75 gives 392 dp, so the height
                // request is 392 × 0.064 = 25.088.
                var width = ConvertPixelsToDp(metrics.Bounds.Width());
                var height = width * 0.064f;

                Element.HeightRequest = height;
                Element.WidthRequest = width;
            }
        }

        /// <summary>
        /// Divides by the density and truncates toward zero.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            return (int) (pixelValue / Resources.DisplayMetrics.Density);
        }
    }
}
