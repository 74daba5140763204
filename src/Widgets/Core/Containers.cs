/*
 * Child lists and the container widgets that lay them out. WidgetList is an immutable list built
 * from collection expressions, arrays, single widgets or tuples of up to eight, and a default
 * instance enumerates as empty. Setting a container's Widgets detaches the old children and
 * attaches the new ones, passing on the theme. It then lays out again and raises Changed. Each
 * subclass overrides ArrangeChildren to turn the container's size into child frames through
 * LayoutParams.
 */
using System.Runtime.CompilerServices;

namespace Widgets.Core
{
    /// <summary>
    /// CollectionBuilder lets a collection expression such as [a, b] build a WidgetList through
    /// Create.
    /// </summary>
    [CollectionBuilder(typeof(WidgetList), nameof(Create))]
    public readonly struct WidgetList : IEnumerable<AWidget>
    {
        /// <summary>
        /// Null in default(WidgetList); GetEnumerator treats that case as an empty list.
        /// </summary>
        readonly ImmutableList<AWidget>? _items;

        WidgetList(IEnumerable<AWidget> items)
        {
            _items = ImmutableList.CreateRange(items);
        }

        public static WidgetList Create(ReadOnlySpan<AWidget> items) => new(items.ToArray());

        public IEnumerator<AWidget> GetEnumerator() => (_items ?? ImmutableList<AWidget>.Empty).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator WidgetList(AWidget widget) => new([widget]);

        public static implicit operator WidgetList(AWidget[] widgets) => new(widgets);

        public static implicit operator WidgetList(ImmutableList<AWidget> widgets) => new(widgets);

        public static implicit operator WidgetList((AWidget, AWidget) t) => new([t.Item1, t.Item2]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4, t.Item5]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6, t.Item7]);

        public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget, AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6, t.Item7, t.Item8]);
    }

    /// <summary>Children overlap; each is placed in the whole area by its own anchors and size.</summary>
    public class OverflowWidget : AWidget
    {
        WidgetList _widgets = [];

        public WidgetList Widgets
        {
            get => _widgets;
            set
            {
                // Old children are detached first, so a child in both the old and new lists is
                // detached and then attached again, and it keeps this widget as its parent.
                foreach (var child in _widgets)
                    Detach(child);
                _widgets = value;
                foreach (var child in _widgets)
                    Attach(child);
                Layout();
                RaiseChanged();
            }
        }

        public override IEnumerable<AWidget> Children => _widgets;

        protected override void ArrangeChildren(Vector2 size)
        {
            // Every child gets the same full area, so children overlap and are sized and anchored
            // only by their own layout params.
            var bounds = new Rect(0, 0, size.X, size.Y);
            foreach (var child in _widgets)
                child.Place(LayoutParams.Place(child.LayoutParams, bounds));
        }
    }

    /// <summary>Splits its width evenly between the children, with spacing between and padding around.</summary>
    public class HorizontalGridWidget : OverflowWidget
    {
        public float Spacing { get; set; }

        public float Padding { get; set; }

        protected override void ArrangeChildren(Vector2 size)
        {
            var cells = Widgets.ToList();
            // Cell width = (width − 2·padding − spacing·(n−1)) / n; for example, 300 wide with
            // padding 10, spacing 5 and three children gives (300 − 20 − 10) / 3 = 90, placing
            // cells at x 10, 105 and 200. With no children the loop places nothing.
            var cell = (size.X - 2 * Padding - Spacing * (cells.Count - 1)) / cells.Count;
            for (int i = 0; i < cells.Count; i++)
                cells[i].Place(LayoutParams.Place(cells[i].LayoutParams,
                    new Rect(Padding + i * (cell + Spacing), Padding, cell, size.Y - 2 * Padding)));
        }
    }

    /// <summary>Splits its height evenly between the children, with spacing between and padding around.</summary>
    public class VerticalGridWidget : OverflowWidget
    {
        public float Spacing { get; set; }

        public float Padding { get; set; }

        protected override void ArrangeChildren(Vector2 size)
        {
            var cells = Widgets.ToList();
            // The same split along the height, for example 300 high with padding 10, spacing 5 and
            // three children gives cells 90 high at y 10, 105 and 200; each spans the width minus
            // both paddings.
            var cell = (size.Y - 2 * Padding - Spacing * (cells.Count - 1)) / cells.Count;
            for (int i = 0; i < cells.Count; i++)
                cells[i].Place(LayoutParams.Place(cells[i].LayoutParams,
                    new Rect(Padding, Padding + i * (cell + Spacing), size.X - 2 * Padding, cell)));
        }
    }

    /// <summary>Puts the children one after another from the left, each at its own width.</summary>
    public class HorizontalStackWidget : OverflowWidget
    {
        public float Spacing { get; set; }

        protected override void ArrangeChildren(Vector2 size)
        {
            float x = 0;
            foreach (var child in Widgets)
            {
                float width = 0;
                // A child without layout params stays 0 wide, yet x still moves on by the spacing.
                child.LayoutParams?.TryGetWidth(out width);
                // The child's top, bottom and height settle its vertical place within 0 to the
                // stack's height.
                var (y, height) = LayoutParams.PlaceAxis(child.LayoutParams?.Top, child.LayoutParams?.Bottom, child.LayoutParams?.Height, 0, size.Y);
                child.Place(new Rect(x, y, width, height));
                // For example, widths 40 and 60 with spacing 8 put children at x 0 and 48.
                x += width + Spacing;
            }
        }
    }

    /// <summary>Puts the children one under another from the top, each at its own height.</summary>
    public class VerticalStackWidget : OverflowWidget
    {
        public float Spacing { get; set; }

        protected override void ArrangeChildren(Vector2 size)
        {
            float y = 0;
            foreach (var child in Widgets)
            {
                float height = 0;
                // A child without layout params stays 0 high, yet y still moves on by the spacing.
                child.LayoutParams?.TryGetHeight(out height);
                // The child's left, right and width settle its horizontal place within 0 to the
                // stack's width.
                var (x, width) = LayoutParams.PlaceAxis(child.LayoutParams?.Left, child.LayoutParams?.Right, child.LayoutParams?.Width, 0, size.X);
                child.Place(new Rect(x, y, width, height));
                // For example, heights 30 and 50 with spacing 4 put children at y 0 and 34.
                y += height + Spacing;
            }
        }
    }
}
