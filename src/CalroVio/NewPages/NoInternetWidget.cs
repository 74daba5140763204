/*
 * Builds a full-size white notice about a missing internet connection. The notice stacks an image,
 * a title, a message and an OK button. It starts hidden, and its OK button hides it again, so the
 * code that owns it is what sets `Visible` to true.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class NoInternetWidget : OverflowWidget
{
    public NoInternetWidget(ImageRepository imageRepository)
    {
        // Hidden from construction; nothing here shows it.
        Visible = false;

        var background = new BorderWidget
        {
            FillColor = new RgbaColor(255, 255, 255),
        };

        var image = new ImageWidget
        {
            Image = imageRepository.GetImage("no_internet.png"),
            ImageAlignment = ImageAlignment.OuterBottom,
            LayoutParams = new LayoutParams().WithSize(150, 150).WithBottom(10),
        };

        var title = new TextWidget
        {
            Multiline = true,
            Text = "No internet\nconnection available",
            TextColor = new RgbaColor(51, 51, 51),
            FontSize = 20,
            Font = imageRepository.OpenSans600,
            LayoutParams = new LayoutParams().WithSize(300, 55),
        };

        var message = new TextWidget
        {
            Text = "Your device is not connected to the internet, please make sure your connection is working.",
            TextColor = new RgbaColor(102, 102, 102, 255), // #666666FF
            Multiline = true,
            FontSize = 16,
            LayoutParams = new LayoutParams().WithSize(300, 64),
        };

        var button = new ButtonWidget
        {
            Text = "OK",
            TextColor = new RgbaColor(255, 255, 255),
            BorderFillColor = ImageRepository.ColorBlueMain,
            BorderRadius = 6,
            LayoutParams = new LayoutParams().WithSize(300, 48),
            ClickAction = () => Visible = false,
        };

        var dialogHolder = new VerticalStackWidget
        {
            Spacing = 20,
            Widgets = (image, title, message, button),
        };

        Widgets = (background, dialogHolder);
    }
}
