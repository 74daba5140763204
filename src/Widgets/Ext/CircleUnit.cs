/*
 * Describes a circle as a shape path: it starts at the top point (cx, cy - r) and passes four Arc
 * segments of radius r through the right, bottom, left and top points. The tuple constructor
 * forwards to the filled form.
 */
using Widgets.Core;

namespace Widgets.Ext
{
    public class CircleUnit : ShapeUnit
    {
        /// <summary>
        /// 带有填充的圆
        /// </summary>
        public CircleUnit((double, double) c, double r, RgbaColor fillColor) : this(c.Item1, c.Item2, r, fillColor) { }

        /// <summary>
        /// For cx=0, cy=0, r=1, the start is (0,-1) and the arcs get (1,0), (0,1), (-1,0) and
        /// (0,-1). The last point equals the start, so the path closes.
        /// </summary>
        public CircleUnit(double cx, double cy, double r, RgbaColor fillColor)
            : base(
            (cx, cy - r),
            fillColor,
            new Arc(cx + r, cy, r),
            new Arc(cx, cy + r, r),
            new Arc(cx - r, cy, r),
            new Arc(cx, cy - r, r))
        { }

        /// <summary>
        /// 描边的圆
        /// </summary>
        public CircleUnit(double cx, double cy, double r, double strokeThickness, RgbaColor strokeColor)
            : base(
            (cx, cy - r),
            strokeThickness, strokeColor,
            new Arc(cx + r, cy, r),
            new Arc(cx, cy + r, r),
            new Arc(cx - r, cy, r),
            new Arc(cx, cy - r, r))
        { }
    }
}
