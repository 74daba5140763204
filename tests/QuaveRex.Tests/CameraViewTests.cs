/*
 * Tests CameraScannerView on its own: it is built and attached on the main looper, frames from the
 * camera picture arrive through FrameReady, each scan mode reports whether its detectors work, and
 * NV21 pixels convert to RGBA. The class is in the "Device" collection with AppTests because it
 * sets the static camera picture that both classes use.
 */
using Android.Content;
using Android.OS;
using CameraView.Droid;

namespace QuaveRex.Tests;

[Collection("Device")]
public class CameraViewTests
{
    static async Task<FrameViewResult> FirstFrame(CameraScannerViewMode mode, Func<FrameViewResult, bool> wanted)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from continuing inside the
        // FrameReady handler on the view's thread. TrySetResult ignores the frames that keep
        // arriving after the first wanted one.
        var frame = new TaskCompletionSource<FrameViewResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        var view = await Looper.MainLooper.RunAsync(() =>
        {
            var view = new CameraScannerView(new Context());
            view.SetScanMode(mode);
            view.FrameReady += result => { if (wanted(result)) frame.TrySetResult(result); };
            view.AttachToWindow();
            return view;
        });
        try
        {
            // If no wanted frame arrives within 10 seconds, WaitAsync throws TimeoutException; the
            // finally detaches the view on the main looper either way.
            return await frame.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            await Looper.MainLooper.RunAsync(view.DetachFromWindow);
        }
    }

    [Fact]
    public async Task ShownViewDetectsTheBarcodeThatTheCameraSees()
    {
        Android.Hardware.Camera.Picture = Pictures.Ean13("9780306406157");

        var frame = await FirstFrame(CameraScannerViewMode.BarcodeOnly, f => f.DetectorResult?.Barcodes.Length > 0);

        Assert.Equal("9780306406157", Assert.Single(frame.DetectorResult.Barcodes).Value);
        Assert.Equal((1280, 720), (frame.Width, frame.Height));
        Assert.Equal((1280, 720), (frame.DetectorResult.CameraWidth, frame.DetectorResult.CameraHeight));
    }

    [Fact]
    public async Task ViewIsOperationalWhenTheDetectorsOfItsModeAre()
    {
        var operational = await Looper.MainLooper.RunAsync(() =>
        {
            var view = new CameraScannerView(new Context());
            return new[] { CameraScannerViewMode.BarcodeOnly, CameraScannerViewMode.TextOnly, CameraScannerViewMode.BarcodeAndText }
                .Select(mode => { view.SetScanMode(mode); return view.IsOperational; }).ToArray();
        });

        // One view is switched through the three modes, and only barcode-only mode reports the
        // view as operational.
        Assert.Equal([true, false, false], operational);
    }

    [Fact]
    public async Task ModeNoneRaisesFramesWithoutDetection()
    {
        Android.Hardware.Camera.Picture = Pictures.Ean13("9780306406157");

        var frame = await FirstFrame(CameraScannerViewMode.None, _ => true);

        Assert.Null(frame.DetectorResult);
        // In mode None, frames still arrive in NV21 format, but they carry no detector result.
        Assert.Equal(Android.Graphics.ImageFormatType.Nv21, frame.Format);
    }

    [Fact]
    public void Nv21PixelBecomesRgba()
    {
        // 2x2 frame: luma 81 for every pixel, then one V,U pair (240, 90): pure red in BT.601.
        var bytes = new byte[] { 81, 81, 81, 81, 240, 90 };
        var frame = new FrameViewResult(null, 2, 2, 0, bytes, Android.Graphics.ImageFormatType.Nv21);

        // In a 2x2 frame all four pixels share the one V,U pair, so pixel (1,1) uses V 240 and U
        // 90 with luma 81.
        var rgba = frame.GetRgbaPixel(1, 1);

        // Red is in the top byte and alpha in the low byte. With the BT.601 video-range formulas,
        // R ≈ 1.164·65 + 1.596·112 ≈ 254, while G and B come out just below zero and clamp to 0.
        // The ranges allow for rounding.
        Assert.InRange(rgba >> 24, 250u, 255u);
        Assert.InRange(rgba >> 16 & 0xFF, 0u, 5u);
        Assert.InRange(rgba >> 8 & 0xFF, 0u, 5u);
        Assert.Equal(255u, rgba & 0xFF);
    }
}
