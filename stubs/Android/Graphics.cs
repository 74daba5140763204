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

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
