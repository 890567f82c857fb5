// Stands in for Android.Graphics, Android.Views, Android.Widget, AndroidX.Window.Layout and NGraphics (with its Android
// platform): colours, drawables, bitmaps and canvases that hold what the renderers give them, the phone's one window size,
// and an SVG reader that reads the image's size from its root element.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        /// <summary>
        /// "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Unlike Android, which needs the leading '#' and also takes colour names such as
            // "red", this stub trims any number of '#' signs and takes only six or eight hex
            // digits.
            var hex = colorString.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new ArgumentException("Unknown color");
            }

            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(unchecked((int)(hex.Length == 6 ? value | 0xFF000000 : value)));
        }

        public int ToArgb() => _argb;
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// The app's drawables are XML placeholders, which decode to no bitmap, as on Android.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => null;
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
            // Only the two array lengths are compared and nothing is kept, while Android also
            // throws when fewer than two colours are given.
            if (positions != null && positions.Length != colors.Length)
            {
                throw new ArgumentException("color and position arrays must be of equal length");
            }
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool Dither { get; set; }

        public Shader Shader { get; private set; }

        public Shader SetShader(Shader shader) => Shader = shader;
    }

    /// <summary>
    /// The phone draws no views, so no canvas is handed to a renderer.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        private Canvas()
        {
        }

        public int Height { get; }

        public void DrawPaint(Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation
        {
            TopBottom,
            BottomTop,
            LeftRight,
            RightLeft
        }

        public int[] Colors { get; private set; }

        public Orientation GradientOrientation { get; private set; }

        public float CornerRadius { get; private set; }

        public void SetColors(int[] colors) => Colors = colors;

        public void SetOrientation(Orientation orientation) => GradientOrientation = orientation;

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }

    public class StateListDrawable : Drawable
    {
        /// <summary>
        /// The state and drawable are discarded here, while Android keeps them and picks a drawable
        /// by the view's state.
        /// </summary>
        public void AddState(int[] stateSet, Drawable drawable)
        {
        }
    }
}

namespace Android.Views
{
    public interface IWindowManager
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public Android.Graphics.Drawables.Drawable Background { get; set; }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context) : base(context)
        {
        }

        protected virtual void DispatchDraw(Android.Graphics.Canvas canvas)
        {
        }
    }
}

namespace Android.Widget
{
    using Android.Graphics;

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Bitmap Bitmap { get; private set; }

        public ScaleType ImageScaleType { get; private set; }

        public void SetScaleType(ScaleType scaleType) => ImageScaleType = scaleType;

        public void SetImageBitmap(Bitmap bitmap) => Bitmap = bitmap;

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitXy = new ScaleType();
        }
    }

    public class Button : Android.Views.View
    {
        public Button(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }
}

namespace AndroidX.Window.Layout
{
    using Android.App;
    using Android.Graphics;

    public class WindowMetrics : Java.Lang.Object
    {
        internal WindowMetrics(Rect bounds)
        {
            Bounds = bounds;
        }

        public Rect Bounds { get; }
    }

    public class WindowMetricsCalculator : Java.Lang.Object
    {
        public static CompanionType Companion { get; } = new CompanionType();

        /// <summary>
        /// The phone's one screen, which the activity fills.
        /// </summary>
        public WindowMetrics ComputeCurrentWindowMetrics(Activity activity) =>
            new WindowMetrics(new Rect(0, 0, Phone.ScreenWidthPixels, Phone.ScreenHeightPixels));

        public sealed class CompanionType
        {
            public WindowMetricsCalculator OrCreate { get; } = new WindowMetricsCalculator();
        }
    }
}

namespace NGraphics
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public interface ICanvas
    {
    }

    public interface IImage
    {
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    public class Graphic
    {
        internal Graphic(Size size)
        {
            Size = size;
        }

        public Size Size { get; }

        /// <summary>
        /// The placeholders hold no shapes to draw.
        /// </summary>
        public void Draw(ICanvas canvas)
        {
        }
    }

    /// <summary>
    /// Reads the image's size from the root element's width and height, else from its viewBox.
    /// </summary>
    public class SvgReader
    {
        /// <summary>
        /// The pixelsPerInch argument is ignored, and only the size is read, with no shapes, unlike
        /// NGraphics, which builds the whole drawing.
        /// </summary>
        public SvgReader(TextReader reader, double pixelsPerInch = 160)
        {
            var root = XDocument.Load(reader).Root;
            var viewBox = ((string)root.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var width = Length((string)root.Attribute("width")) ?? (viewBox == null ? 0 : Length(viewBox[2]) ?? 0);
            var height = Length((string)root.Attribute("height")) ?? (viewBox == null ? 0 : Length(viewBox[3]) ?? 0);
            Graphic = new Graphic(new Size(width, height));
        }

        public Graphic Graphic { get; }

        private static double? Length(string value)
        {
            var number = new string((value ?? string.Empty).TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var length) ? length : (double?)null;
        }
    }

    public class BitmapImage : IImage
    {
        internal BitmapImage(Android.Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public class AndroidPlatform
    {
        /// <summary>
        /// The transparency argument is ignored, and the bitmap holds only the scaled size, rounded
        /// up.
        /// </summary>
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true) => new BitmapCanvas(size, scale);

        private sealed class BitmapCanvas : IImageCanvas
        {
            private readonly Android.Graphics.Bitmap _bitmap;

            public BitmapCanvas(Size size, double scale)
            {
                _bitmap = new Android.Graphics.Bitmap((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale));
            }

            public IImage GetImage() => new BitmapImage(_bitmap);
        }
    }
}
