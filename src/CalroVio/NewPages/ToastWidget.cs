/*
 * Shows up to three lines of text — black, then green, then red — on a white pill-shaped panel
 * over a colored overlay. `Set` replaces all three texts. It then resizes the panel to fit the
 * lines that are not empty and lays out the widget again.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class ToastWidget : OverflowWidget
{
    readonly BorderWidget _white;
    readonly TextWidget _black;
    readonly TextWidget _red;
    readonly TextWidget _green;
    readonly OverflowWidget _panel;
    readonly ImageRepository _imageRepository;

    public ToastWidget(ImageRepository imageRepository)
    {
        _imageRepository = imageRepository;

        var gradeOverlay = new BorderWidget
        {
            FillColor = RgbaColor.FromRgba(0x00000059),
        };

        _white = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
        };

        _black = new TextWidget
        {
            TextColor = new RgbaColor(0, 0, 0),
            LayoutParams = new LayoutParams().WithTop(0),
        };

        _red = new TextWidget
        {
            TextColor = RgbaColor.FromRgb(0xdb4437),
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithTop(0),
        };

        _green = new TextWidget
        {
            TextColor = RgbaColor.FromRgb(0x4eb25f),
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithTop(0),
        };

        _panel = new OverflowWidget
        {
            Widgets = (_white, _black, _red, _green),
            LayoutParams = new LayoutParams(),
        };

        Widgets = (gradeOverlay, _panel);
    }

    /// <summary>
    /// Passing an empty string leaves that line out of the size calculation.
    /// </summary>
    public void Set(string black, string green, string red)
    {
        _black.Text = black;
        _green.Text = green;
        _red.Text = red;
        Hug();
    }

    /// <summary>
    /// Stacks the non-empty lines starting 10 from the top and adds 10 of bottom padding. The panel
    /// width is the widest line plus 30 plus the height. The corner radius of h/2 makes a pill. For
    /// example, black measuring 100×20, green 80×20 and red empty give h = 10+20+20+10 = 60 and w =
    /// 100+30 = 130. The panel is then 190×60 with radius 30.
    /// </summary>
    void Hug()
    {
        var w = 0f;
        var h = 10f;

        void HugInternal(TextWidget text)
        {
            if (!string.IsNullOrEmpty(text.Text))
            {
                (float width, float height) = _imageRepository.MeasureText(text);
                // Skipped lines keep their old layout values, but they draw no text because their
                // text is empty.
                text.LayoutParams.WithTop(h).WithHeight(height);
                w = Math.Max(w, width);
                h += height;
            }
        }

        HugInternal(_black);
        HugInternal(_green);
        HugInternal(_red);

        h += 10;
        w += 30;

        _white.Radius = h / 2;
        _panel.LayoutParams.WithSize(w + h, h);
        // The outer widget is laid out first and then the panel, so the panel's new size is
        // applied to its own children.
        Layout();
        _panel.Layout();
    }
}
