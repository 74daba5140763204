namespace Widgets.Core
{
    /// <summary>A point on a shape's outline, reached by an arc of radius <see cref="R"/> from the previous point.</summary>
    public readonly record struct Arc(double X, double Y, double R);

    /// <summary>A closed shape drawn from <see cref="Start"/> through its arcs, filled or stroked.</summary>
    public class ShapeUnit
    {
        public readonly (double X, double Y) Start;
        public readonly Arc[] Arcs;
        public readonly RgbaColor? FillColor;
        public readonly RgbaColor? StrokeColor;
        public readonly double StrokeThickness;

        /// <summary>
        /// A filled shape has a null StrokeColor and a StrokeThickness of 0.
        /// </summary>
        public ShapeUnit((double, double) start, RgbaColor fillColor, params Arc[] arcs)
        {
            Start = start;
            FillColor = fillColor;
            // Keeps the caller's array as passed, so later changes to it show in the shape.
            Arcs = arcs;
        }

        /// <summary>
        /// A stroked shape has a null FillColor.
        /// </summary>
        public ShapeUnit((double, double) start, double strokeThickness, RgbaColor strokeColor, params Arc[] arcs)
        {
            Start = start;
            StrokeThickness = strokeThickness;
            StrokeColor = strokeColor;
            Arcs = arcs;
        }
    }
}
