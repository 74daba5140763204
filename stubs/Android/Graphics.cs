// Stand-in for .NET for Android: colours, points, pixel formats and drawables.
namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A)
    {
        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, 255) { }
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public enum ImageFormatType
    {
        Nv21 = 17,
    }

    public enum Format
    {
        Opaque = -1,
    }

    public static class ImageFormat
    {
        public static int GetBitsPerPixel(ImageFormatType format) => format == ImageFormatType.Nv21 ? 12 : -1;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
    }

    /// <summary>A decoded picture.</summary>
    public class Bitmap : Java.Lang.Object
    {
    }

    /// <summary>Decodes PNG, JPEG, BMP and GIF pictures, handing on to StbImageSharp.</summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InMutable { get; set; }
        }

        /// <summary>
        /// Decodes only to test the stream, then returns a Bitmap with no pixels or size, and
        /// ignores padding and options; real Android returns the decoded picture.
        /// </summary>
        public static Bitmap? DecodeStream(Stream stream, Rect? outPadding, Options? options)
        {
            try
            {
                StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new();

        public static Typeface CreateFromFile(string path) =>
            File.Exists(path) ? new Typeface() : throw new FileNotFoundException(path);
    }

    /// <summary>Measures text as a renderer stand-in: each character about half the text size wide.</summary>
    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; } = 12;

        public float FontSpacing => TextSize * 1.17f;

        public Typeface? SetTypeface(Typeface? typeface) => typeface;

        public float MeasureText(string text) => text.Length * TextSize * 0.55f;
    }
}
