/*
 * Builds the ISBN entry field: a search button on the left, a text input, and a clear button on
 * the right over a rounded background. On each text change it keeps only digits and 'x'/'X', cuts
 * the text to 13 characters, and writes the result back with the selection clamped. It then
 * reports the cleaned text through `textChanged`. The search button passes the current text to
 * `search`. `EnterText` lets outside code insert text at the selection.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class IsbnInputWidget : OverflowWidget
{
    readonly BorderWidget _inputBg;
    readonly TextInputWidget _input;
    readonly Action<string> _textChanged;
    readonly Action<string> _search;
    readonly ButtonWidget _clear;

    public string Text
    {
        get => _input.Text;
        set => _input.Text = value;
    }

    public bool Focused
    {
        get => _input.Focused;
        set => _input.Focused = value;
    }

    public IsbnInputWidget(ImageRepository imageRepository, Action<string> textChanged, Action<string> search)
    {
        _textChanged = textChanged;
        _search = search;

        _inputBg = new BorderWidget
        {
            FillColor = new RgbaColor(242, 245, 250),
            Radius = 6,
            StrokeColor = ImageRepository.ColorBlueMain,
        };

        _input = new TextInputWidget
        {
            Hint = "Enter ISBN",
            LayoutParams = new LayoutParams().WithLeft(42),
            InputType = TextInputWidget.InputTypes.Number | TextInputWidget.InputTypes.String,
        };
        _input.TextValue.Add(OnTextChanged);
        _input.FocusedValue.Add(OnFocusChanged);

        var button = new ButtonWidget
        {
            Icon = imageRepository.GetImage("search.png"),
            IconSize = (24, 24),
            BorderRadius = 6,
            LayoutParams = new LayoutParams().WithLeft(0).WithSize(40, 40),
        };

        button.Command.Add(OnSearchCommand);

        _clear = new ButtonWidget
        {
            Visible = false,
            TextColor = new RgbaColor(255, 255, 255),
            Icon = imageRepository.GetImage("clear_all_text.png"),
            IconSize = (40, 40),
            BorderRadius = 6,
            LayoutParams = new LayoutParams().WithRight(0).WithSize(40, 40),
        };
        _clear.Command.Add(OnClearTextCommand);

        Widgets = (_inputBg, button, _input, _clear);
    }

    void OnClearTextCommand()
    {
        // Clearing the text raises a text change, which hides this button again through
        // `OnTextChanged`.
        _input.Text = "";
    }

    void OnSearchCommand()
    {
        _search(_input.Text ?? "");
    }

    async void OnTextChanged(string? v)
    {
        // Everything below runs after this delay, not inside the notification call.
        await Task.Delay(1);

        // Empty text hides the clear button and returns early, so `_textChanged` is not called for
        // empty input.
        if (string.IsNullOrEmpty(v))
        {
            _clear.Visible = false;
            return;
        }

        _clear.Visible = true;

        // For example, "978-0-13x" becomes "978013x". Characters after the thirteenth valid one
        // are dropped.
        var filtered = string.Concat(v.Where(c => char.IsDigit(c) || c == 'x' || c == 'X').Take(13));

        if (filtered != v)
        {
            (int selectionStart, int selectionEnd) = _input.Selection;

            _input.Text = filtered;
            // For example, a caret at (10, 10) with filtered text of length 8 becomes (8, 8).
            _input.Selection = (Math.Min(selectionStart, filtered.Length), Math.Min(selectionEnd, filtered.Length));
        }

        _textChanged(filtered);
    }

    void OnFocusChanged(bool value)
    {
        // A 1-pixel border shows while the input has focus, and none otherwise.
        _inputBg.StrokeThickness = value ? 1 : 0;
    }

    /// <summary>
    /// Replaces the selected text with `enter` and puts the caret right after it. For example, with
    /// text "12345", selection (2, 4) and enter "9": head is "12", tail is "5", the text becomes
    /// "1295" and the caret moves to 3.
    /// </summary>
    public void EnterText(string enter)
    {
        (int selectionStart, int selectionEnd) = _input.Selection;
        var text = _input.Text ?? "";

        // When the selection starts at or past the end, all of the text becomes the head.
        var head = selectionStart < text.Length ? text.Substring(0, selectionStart) : text;
        var tail = selectionEnd < text.Length ? text.Substring(selectionEnd) : "";

        _input.Text = head + enter + tail;

        var anchor = head.Length + enter.Length;
        _input.Selection = (anchor, anchor);
    }
}
