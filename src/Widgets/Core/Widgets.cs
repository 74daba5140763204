/*
 * Widget classes whose state the Android views copy into native views whenever a widget reports a
 * change. Most properties back onto a field and write through the base class's Set. ButtonWidget
 * handles taps, and TextInputWidget keeps its text and focus in BindableValue instances that both
 * styles and views can reach.
 */
using Widgets.Ext;

namespace Widgets.Core
{
    public class BorderWidget : AWidget
    {
        RgbaColor _fillColor, _strokeColor;
        float _radius, _padding, _strokeThickness;

        public RgbaColor FillColor { get => _fillColor; set => Set(ref _fillColor, value); }

        public float Radius { get => _radius; set => Set(ref _radius, value); }

        public float Padding { get => _padding; set => Set(ref _padding, value); }

        public RgbaColor StrokeColor { get => _strokeColor; set => Set(ref _strokeColor, value); }

        public float StrokeThickness { get => _strokeThickness; set => Set(ref _strokeThickness, value); }
    }

    public class TextWidget : AWidget
    {
        string? _text;
        /// <summary>
        /// The default is opaque black, since the three-int constructor fills alpha with 255.
        /// </summary>
        RgbaColor _textColor = new(0, 0, 0);
        IFont? _font;
        float _fontSize = 14;
        bool _multiline, _ellipsize;
        /// <summary>
        /// New text widgets default to centred horizontal alignment.
        /// </summary>
        TextAlignment _horizontalTextAlignment = TextAlignment.Center;

        public string? Text { get => _text; set => Set(ref _text, value); }

        public RgbaColor TextColor { get => _textColor; set => Set(ref _textColor, value); }

        public IFont? Font { get => _font; set => Set(ref _font, value); }

        public float FontSize { get => _fontSize; set => Set(ref _fontSize, value); }

        public bool Multiline { get => _multiline; set => Set(ref _multiline, value); }

        public bool Ellipsize { get => _ellipsize; set => Set(ref _ellipsize, value); }

        public TextAlignment HorizontalTextAlignment { get => _horizontalTextAlignment; set => Set(ref _horizontalTextAlignment, value); }
    }

    public class ImageWidget : AWidget
    {
        IImage? _image;
        ImageAlignment _imageAlignment;

        public IImage? Image { get => _image; set => Set(ref _image, value); }

        public ImageAlignment ImageAlignment { get => _imageAlignment; set => Set(ref _imageAlignment, value); }
    }

    public class ButtonWidget : AWidget
    {
        string? _text;
        RgbaColor _textColor = new(0, 0, 0);
        IFont? _font;
        float _fontSize = 14;
        IImage? _icon;
        Vector2? _iconSize;
        /// <summary>
        /// This is left at default(RgbaColor), with every channel 0, which is fully transparent;
        /// ButtonWidgetView uses it as the view's background color.
        /// </summary>
        RgbaColor _borderFillColor;
        float _borderRadius;

        public string? Text { get => _text; set => Set(ref _text, value); }

        public RgbaColor TextColor { get => _textColor; set => Set(ref _textColor, value); }

        public IFont? Font { get => _font; set => Set(ref _font, value); }

        public float FontSize { get => _fontSize; set => Set(ref _fontSize, value); }

        public IImage? Icon { get => _icon; set => Set(ref _icon, value); }

        public Vector2? IconSize { get => _iconSize; set => Set(ref _iconSize, value); }

        public RgbaColor BorderFillColor { get => _borderFillColor; set => Set(ref _borderFillColor, value); }

        public float BorderRadius { get => _borderRadius; set => Set(ref _borderRadius, value); }

        public Action? ClickAction { get; set; }

        /// <summary>Actions run on each click, after <see cref="ClickAction"/>.</summary>
        public List<Action> Command { get; } = new();

        public BindableValue<bool> AnimateInteractionsValue { get; } = new(true);

        public override bool Tap()
        {
            // A button that is not shown reports the tap as unhandled and runs none of its
            // actions.
            if (!IsShown)
                return false;
            // The base tap runs first, then ClickAction, then the Command actions in list order.
            base.Tap();
            ClickAction?.Invoke();
            // Iterating a copy lets an action add to or remove from Command without breaking this
            // loop; such edits take effect on the next tap.
            foreach (var action in Command.ToList())
                action();
            return true;
        }
    }

    public class TextInputWidget : AWidget
    {
        [Flags]
        public enum InputTypes
        {
            /// <summary>
            /// These are flag values, so String | Number combines to 3.
            /// </summary>
            String = 1,
            Number = 2,
        }

        string? _hint;
        InputTypes _inputType = InputTypes.String;
        (int, int) _selection;

        public TextInputWidget()
        {
            // Text and Focused live in bindable values rather than in Set-backed fields, so their
            // Changed events are routed to RaiseChanged as well.
            TextValue.Changed += RaiseChanged;
            FocusedValue.Changed += RaiseChanged;
        }

        public string? Hint { get => _hint; set => Set(ref _hint, value); }

        public InputTypes InputType { get => _inputType; set => Set(ref _inputType, value); }

        public BindableValue<string?> TextValue { get; } = new(null);

        public string? Text { get => TextValue.Value; set => TextValue.Value = value; }

        public BindableValue<bool> FocusedValue { get; } = new(false);

        public bool Focused { get => FocusedValue.Value; set => FocusedValue.Value = value; }

        /// <summary>Start and end of the selected text; the caret where they meet.</summary>
        public (int, int) Selection { get => _selection; set => Set(ref _selection, value); }
    }
}
