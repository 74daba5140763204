/*
 * Checks the core widgets' geometry and behaviour without the device. Show sets the content on a
 * RootWidget and places the root on a rect, which lays out the children so their frames can be
 * read.
 */
using Widgets.Core;
using Widgets.Ext;

namespace QuaveRex.Tests;

public class WidgetsCoreTests
{
    static RootWidget Show(AWidget content, float width, float height)
    {
        var root = new RootWidget { Content = content };
        root.Place(new Rect(0, 0, width, height));
        return root;
    }

    [Fact]
    public void CircleUnitHoldsFourArcsAroundItsCentre()
    {
        var circle = new CircleUnit((10, 20), 5, new RgbaColor(255, 0, 0));

        // For centre (10,20) and radius 5, the path starts at the top, (10,15), and its arcs end
        // at the right, bottom and left before returning to the top. A colour given with three
        // parts gets alpha 255.
        Assert.Equal((10.0, 15.0), circle.Start);
        Assert.Equal(new[] { new Arc(15, 20, 5), new Arc(10, 25, 5), new Arc(5, 20, 5), new Arc(10, 15, 5) }, circle.Arcs);
        Assert.Equal(new RgbaColor(255, 0, 0, 255), circle.FillColor);
    }

    [Fact]
    public void OverflowPlacesChildrenByAnchorsAndSizes()
    {
        var banner = new BorderWidget { LayoutParams = new LayoutParams().WithTop(69).WithHeight(125).WithLeft(15).WithRight(15) };
        var corner = new BorderWidget { LayoutParams = new LayoutParams().WithSize(30, 30).WithRight(10).WithBottom(10) };
        var centred = new BorderWidget { LayoutParams = new LayoutParams().WithSize(164, 50) };
        var filling = new BorderWidget();
        Show(new OverflowWidget { Widgets = [banner, corner, centred, filling] }, 360, 640);

        // The banner is 360 − 15 − 15 = 330 wide. The corner sits at x = 360 − 10 − 30 = 320 and y
        // = 640 − 10 − 30 = 600. With no anchors, the centred widget sits at (360 − 164)/2 = 98
        // and (640 − 50)/2 = 295, and a widget with no params fills the root.
        Assert.Equal(new Rect(15, 69, 330, 125), banner.Frame);
        Assert.Equal(new Rect(320, 600, 30, 30), corner.Frame);
        Assert.Equal(new Rect(98, 295, 164, 50), centred.Frame);
        Assert.Equal(new Vector2(360, 640), filling.SizeValue.Value);
    }

    [Fact]
    public void GridSplitsItsWidthWithSpacingAndPadding()
    {
        var a = new ButtonWidget();
        var b = new ButtonWidget();
        var c = new ButtonWidget { LayoutParams = new LayoutParams().WithHeight(20) };
        Show(new HorizontalGridWidget { Widgets = (a, b, c), Spacing = 10, Padding = 5 }, 330, 60);

        // 330 minus 2 × 5 of padding and 2 × 10 of spacing leaves 300, so each cell is 100 wide,
        // at x = 5, 115 and 225. c is 20 high in a 50-high cell, so it is centred at y = 5 + 15 =
        // 20.
        Assert.Equal(new Rect(5, 5, 100, 50), a.Frame);
        Assert.Equal(new Rect(115, 5, 100, 50), b.Frame);
        Assert.Equal(new Rect(225, 20, 100, 20), c.Frame);
    }

    [Fact]
    public void StackPutsChildrenOneAfterAnotherAtTheirSizes()
    {
        var box = new ButtonWidget { LayoutParams = new LayoutParams().WithLeft(0).WithSize(22, 22) };
        var label = new ButtonWidget { LayoutParams = new LayoutParams().WithWidth(80) };
        Show(new HorizontalStackWidget { Widgets = [box, label], Spacing = 10 }, 300, 22);

        Assert.Equal(new Rect(0, 0, 22, 22), box.Frame);
        // The label starts after the box and the spacing, at 22 + 10 = 32.
        Assert.Equal(new Rect(32, 0, 80, 22), label.Frame);
    }

    [Fact]
    public void HiddenWidgetTakesNoTaps()
    {
        int clicks = 0;
        var button = new ButtonWidget { ClickAction = () => clicks++ };
        var panel = new OverflowWidget { Widgets = button, Visible = false };
        Show(panel, 100, 100);

        // A hidden parent makes Tap return false without running the action, so only the tap after
        // the panel is shown is counted.
        Assert.False(button.Tap());
        panel.Visible = true;
        Assert.True(button.Tap());
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ThemeStylesTheButtonsInsideIt()
    {
        var button = new ButtonWidget();
        var theme = new Theme();
        theme.Add(new Style<ButtonWidget>().Add(_ => _.AnimateInteractionsValue, false));

        // Giving the parent a theme also styles the button already inside it.
        new OverflowWidget { Widgets = button }.Theme = theme;

        Assert.False(button.AnimateInteractionsValue.Value);
    }
}
