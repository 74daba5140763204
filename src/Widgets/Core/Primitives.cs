/*
 * Small value types shared by the widget layer: points, rectangles and colors with tuple
 * conversions, plus the image and font services a platform supplies.
 */
namespace Widgets.Core
{
    public readonly record struct Vector2(float X, float Y)
    {
        public static implicit operator Vector2((float x, float y) v) => new(v.x, v.y);

        /// <summary>
        /// An int tuple must be converted with an explicit cast, while a float tuple converts
        /// implicitly.
        /// </summary>
        public static explicit operator Vector2((int x, int y) v) => new(v.x, v.y);
    }

    public readonly record struct Rect(float X, float Y, float Width, float Height)
    {
        public Vector2 Size => new(Width, Height);
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
    }

    public readonly record struct RgbaColor(byte R, byte G, byte B, byte A)
    {
        public RgbaColor(int r, int g, int b) : this(r, g, b, 255) { }

        /// <summary>
        /// Each int is cast to byte unchecked, keeping only its low eight bits, so 300 becomes 44
        /// and -1 becomes 255.
        /// </summary>
        public RgbaColor(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }

        /// <summary>
        /// Channels are packed high to low as R, G, B, A, so 0x11223344 gives R 0x11, G 0x22, B
        /// 0x33 and A 0x44.
        /// </summary>
        public RgbaColor(uint rgba) : this((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba) { }

        public static RgbaColor FromRgba(uint rgba) => new(rgba);

        /// <summary>
        /// The rgb value is shifted left one byte and alpha is filled with 0xFF, so 0x112233
        /// becomes 0x112233FF, an opaque color.
        /// </summary>
        public static RgbaColor FromRgb(uint rgb) => new(rgb << 8 | 0xFF);

        public static implicit operator RgbaColor((int r, int g, int b) c) => new(c.r, c.g, c.b);

        public static implicit operator RgbaColor((int r, int g, int b, int a) c) => new(c.r, c.g, c.b, c.a);

        public static explicit operator RgbaColor(uint rgba) => new(rgba);
    }

    public interface IImage
    {
    }

    public interface IFont
    {
        (float Width, float Height) MeasureText(string text, float fontSize);
    }

    public interface IImageFactory
    {
        IFont LoadFont(Stream stream);

        IImage? FromStream(Stream stream);

        IFont GetDefaultFont();
    }
}
