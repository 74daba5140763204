/*
 * Describes where a widget sits inside a parent rectangle. Optional anchors and sizes, set through
 * chainable With methods, are resolved by Place into a Rect, one axis at a time through PlaceAxis,
 * with the same rules for x and y.
 */
namespace Widgets.Core
{
    public class LayoutParams
    {
        public float? Left, Right, Top, Bottom, Width, Height;

        /// <summary>
        /// Each With method narrows the double to float, stores it on this instance and returns
        /// that same instance, so chained calls mutate one object rather than copy it.
        /// </summary>
        public LayoutParams WithLeft(double value) { Left = (float)value; return this; }

        public LayoutParams WithRight(double value) { Right = (float)value; return this; }

        public LayoutParams WithTop(double value) { Top = (float)value; return this; }

        public LayoutParams WithBottom(double value) { Bottom = (float)value; return this; }

        public LayoutParams WithWidth(double value) { Width = (float)value; return this; }

        public LayoutParams WithHeight(double value) { Height = (float)value; return this; }

        public LayoutParams WithSize(double width, double height) => WithWidth(width).WithHeight(height);

        public bool TryGetWidth(out float width)
        {
            // An unset width reads as 0, and only the return value tells it apart from an explicit
            // 0.
            width = Width ?? 0;
            return Width.HasValue;
        }

        public bool TryGetHeight(out float height)
        {
            height = Height ?? 0;
            return Height.HasValue;
        }

        /// <summary>
        /// Places a widget inside <paramref name="bounds"/> by its anchors and size: a missing size
        /// stretches between the anchors, a size without anchors is centred.
        /// </summary>
        public static Rect Place(LayoutParams? p, Rect bounds)
        {
            // A null p leaves every anchor and size null, so both axes stretch over the full
            // bounds.
            var (x, width) = PlaceAxis(p?.Left, p?.Right, p?.Width, bounds.X, bounds.Width);
            var (y, height) = PlaceAxis(p?.Top, p?.Bottom, p?.Height, bounds.Y, bounds.Height);
            return new Rect(x, y, width, height);
        }

        internal static (float start, float size) PlaceAxis(float? start, float? end, float? size, float origin, float length)
        {
            // With a size, start wins over end when both are set. With origin 0, length 100 and
            // size 20: start 5 gives (5, 20), end 10 alone gives (70, 20), and no anchor gives
            // (40, 20). Without a size, start 5 and end 10 give (5, 85).
            if (size is float s)
            {
                if (start is float a) return (origin + a, s);
                if (end is float b) return (origin + length - b - s, s);
                return (origin + (length - s) / 2, s);
            }
            var first = start ?? 0;
            return (origin + first, length - first - (end ?? 0));
        }
    }
}
