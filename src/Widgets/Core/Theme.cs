/*
 * A theme keeps its styles in the order added. It applies every style to a widget and then,
 * depth-first, to each widget below it, so later styles overwrite values set by earlier ones.
 */
namespace Widgets.Core
{
    public class Theme
    {
        readonly List<AStyle> _styles = new();

        public void Add(AStyle style) => _styles.Add(style);

        /// <summary>Applies the styles to the widget and all the widgets inside it.</summary>
        public void Apply(AWidget widget)
        {
            foreach (var style in _styles)
                style.Apply(widget);
            foreach (var child in widget.Children)
                Apply(child);
        }
    }

    public abstract class AStyle
    {
        public abstract void Apply(AWidget widget);
    }

    public class Style<T> : AStyle where T : AWidget
    {
        readonly List<Action<T>> _setters = new();

        public Style<T> Add<TValue>(Func<T, BindableValue<TValue>> selector, TValue value)
        {
            // The value is captured once here and written through the selected BindableValue on
            // every Apply.
            _setters.Add(widget => selector(widget).Value = value);
            return this;
        }

        public override void Apply(AWidget widget)
        {
            // This matches T and its subclasses; any other widget is left untouched.
            if (widget is T target)
                foreach (var setter in _setters)
                    setter(target);
        }
    }
}
