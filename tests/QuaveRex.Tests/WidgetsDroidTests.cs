/*
 * Checks the Android views made for widgets. Show builds a ViewFactory with the camera module,
 * lays out the root's view at 360 by 640 and attaches it to a window. Descendants walks a view
 * tree, listing each child before that child's own children.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Widgets.Camera;
using Widgets.Camera.Droid;
using Widgets.Core;
using Widgets.Droid;

namespace QuaveRex.Tests;

[Collection("Device")]
public class WidgetsDroidTests
{
    static ViewGroup Show(AWidget content)
    {
        var factory = new ViewFactory(new Context());
        CameraWidgetModule.Register(factory);
        var view = factory.GetView(new RootWidget { Content = content });
        view.Layout(0, 0, 360, 640);
        view.AttachToWindow();
        return view;
    }

    static IEnumerable<View> Descendants(View view) =>
        view is ViewGroup group
            ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).SelectMany(c => Descendants(c).Prepend(c))
            : [];

    [Fact]
    public async Task CameraWidgetSeesTheIsbnOfTheBarcodeAndLightsTheTorch()
    {
        Android.Hardware.Camera.Picture = Pictures.Ean13("9780306406157");
        // RunContinuationsAsynchronously keeps the test's continuation out of the frame callback
        // that completes it. The 10-second WaitAsync fails the test instead of leaving it hanging.
        var seen = new TaskCompletionSource<FrameResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        var camera = new CameraScannerWidget { ScanMode = CameraScannerWidgetMode.BARCODE };
        camera.FrameValue.Add(frame => { if (frame?.GetIsbnList().Contains("9780306406157") == true) seen.TrySetResult(frame); });

        var view = await Looper.MainLooper.RunAsync(() => Show(camera));
        try
        {
            var frame = await seen.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal((1280, 720), frame.GetPreviewSize());

            await Looper.MainLooper.RunAsync(() => camera.Torch = true);
            Assert.True(Android.Hardware.Camera.TorchLit);
        }
        finally
        {
            await Looper.MainLooper.RunAsync(view.DetachFromWindow);
        }
        // Detaching the view must turn the torch off again; the detach is in a finally block, so
        // it happens even when an assert fails.
        Assert.False(Android.Hardware.Camera.TorchLit);
    }

    [Fact]
    public void AndroidViewsPassTapsAndTypingToTheirWidgets()
    {
        int clicks = 0;
        var button = new ButtonWidget { Text = "Add to cart", ClickAction = () => clicks++, LayoutParams = new LayoutParams().WithHeight(48).WithBottom(0) };
        var input = new TextInputWidget { Hint = "Enter ISBN" };
        var view = Show(new OverflowWidget { Widgets = [input, button] });

        var buttonView = Descendants(view).OfType<Button>().Single();
        Assert.Equal([buttonView], Descendants(view).Where(v => v.Clickable));
        Assert.Equal("Add to cart", buttonView.Text);
        // Bottom 0 and height 48 in a 640-high root put the button's top at 592, across the full
        // 360 width.
        Assert.Equal((0, 592, 360, 48), (buttonView.Left, buttonView.Top, buttonView.Width, buttonView.Height));
        buttonView.PerformClick();
        Assert.Equal(1, clicks);

        var inputView = Descendants(view).OfType<EditText>().Single();
        inputView.RequestFocus();
        inputView.Text = "978";
        Assert.True(input.Focused);
        Assert.Equal("978", input.Text);
        // Typing three characters leaves the caret after them, as an empty selection at 3.
        Assert.Equal((3, 3), input.Selection);

        button.Visible = false;
        // Hiding the widget makes its view Gone, and a click on that view then no longer reaches
        // ClickAction.
        Assert.Equal(ViewStates.Gone, buttonView.Visibility);
        buttonView.PerformClick();
        Assert.Equal(1, clicks);
        view.DetachFromWindow();
    }
}
