/*
 * Shows a gray panel saying the camera has no permission. Inside is a 152-high box placed 280 from
 * the top, holding the message and a button. The button calls the supplied `openSettings` action.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class NoCameraPermissionWidget : OverflowWidget
{
    public NoCameraPermissionWidget(ImageRepository imageRepository, Action openSettings)
    {
        var background = new BorderWidget
        {
            FillColor = new RgbaColor(204, 204, 204, 255),
        };

        var text = new TextWidget
        {
            Text = "No camera permissions",
            TextColor = new RgbaColor(0, 0, 0, 204),
            FontSize = 18,
            Font = imageRepository.OpenSans600,
        };

        // Clicking runs `openSettings` directly. The widget keeps no state of its own.
        var button = new ButtonWidget
        {
            Text = "Open settings",
            TextColor = new RgbaColor(255, 255, 255),
            BorderFillColor = ImageRepository.ColorBlueMain,
            BorderRadius = 6,
            LayoutParams = new LayoutParams().WithHeight(48),
            ClickAction = openSettings,
        };

        var holder = new VerticalGridWidget
        {
            Padding = 20,
            Spacing = 16,
            Widgets = (text, button),
        };

        // Fixed height and top offset, so the box sits at the same position whatever the screen
        // height.
        var dialogHolder = new OverflowWidget
        {
            Widgets = (background, holder),
            LayoutParams = new LayoutParams().WithHeight(152).WithTop(280),
        };

        Widgets = dialogHolder;
    }
}
