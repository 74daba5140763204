/*
 * A full-area overlay, hidden by default, made of a tinted background and a centred white pill
 * labelled LOADING. It carries a click gesture with no action over its whole area. Callers show
 * and hide it through Visible.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class LoadingWidget : OverflowWidget
{
    public LoadingWidget()
    {
        var background = new BorderWidget
        {
            FillColor = (RgbaColor)89u
        };

        var back = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
            Radius = 100
        };

        var text = new TextWidget()
        {
            Text = "LOADING",
            TextColor = ImageRepository.ColorBlueMain,
            FontSize = 16
        };

        var dialog = new OverflowWidget
        {
            Widgets = [back, text],
            LayoutParams = new LayoutParams().WithSize(164, 50)
        };

        Gestures.Add(new SimpleClickGesture());

        Widgets = [background, dialog];

        Visible = false;
    }
}
