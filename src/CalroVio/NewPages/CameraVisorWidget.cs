/*
 * Wraps a full-screen camera scanner with a fixed visor overlay of four corner images and a
 * horizontal line, and republishes every scanner frame through FrameValue. Each frame first goes
 * through UpdateCameraSize, which resizes the scanner so the preview covers the whole screen at
 * its own aspect ratio. Only after that does the frame land in FrameValue, so subscribers run
 * after any relayout. Torch reads and writes the scanner's own setting.
 */
using static Misalio.Storyboards.MainStoryboardTemplate2;
using Services;
using Widgets.Camera;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

class CameraVisorWidget : OverflowWidget
{
    readonly CameraScannerWidget _camera;
    readonly IPlatformInfo _platformInfo;

    /// <summary>
    /// Starts as null and then receives every frame the scanner emits, null frames included.
    /// </summary>
    public readonly BindableValue<FrameResult?> FrameValue = new(null);

    public bool Torch 
    { 
        get => _camera.Torch;
        set => _camera.Torch = value;
    }

    public CameraVisorWidget(ImageRepository imageRepository, IPlatformInfo platformInfo)
    {
        _platformInfo = platformInfo;

        // Starts at screen size; UpdateCameraSize replaces this once a frame reports its preview
        // size.
        _camera = new CameraScannerWidget
        {
            ScanMode = CameraScannerWidgetMode.ANY,
            LayoutParams = new LayoutParams().WithTop(0).WithSize(platformInfo.ScreenWidth, platformInfo.ScreenHeight),
        };
        _camera.FrameValue.Add(OnBarcodeScanned);

        // The four 20x20 corners span tops 90 to 270, so the line at top 177 with height 6 is
        // centred at 180, the middle of that box.
        var frame1 = new ImageWidget
        {
            Image = imageRepository.GetImage("camera_frame_1.png"),
            LayoutParams = new LayoutParams().WithSize(20, 20).WithRight(40).WithTop(250),
        };
        var frame2 = new ImageWidget
        {
            Image = imageRepository.GetImage("camera_frame_2.png"),
            LayoutParams = new LayoutParams().WithSize(20, 20).WithLeft(40).WithTop(250),
        };
        var frame3 = new ImageWidget
        {
            Image = imageRepository.GetImage("camera_frame_3.png"),
            LayoutParams = new LayoutParams().WithSize(20, 20).WithRight(40).WithTop(90),
        };
        var frame4 = new ImageWidget
        {
            Image = imageRepository.GetImage("camera_frame_4.png"),
            LayoutParams = new LayoutParams().WithSize(20, 20).WithLeft(40).WithTop(90),
        };

        var line = new BorderWidget
        {
            FillColor = (219, 68, 55),
            Radius = 3,
            LayoutParams = new LayoutParams().WithHeight(6).WithLeft(38).WithRight(38).WithTop(177),
        };

        Widgets = (_camera, frame1, frame2, frame3, frame4, line);
    }

    private void OnBarcodeScanned(FrameResult? value)
    {
        UpdateCameraSize(value);
        FrameValue.Value = value;
    }

    private void UpdateCameraSize(FrameResult? value)
    {
        if (value == null || _camera == null)
        {
            return;
        }

        float screenWidth = _platformInfo.ScreenWidth;
        float screenHeight = _platformInfo.ScreenHeight;

        // Zero sizes are skipped so the ratios below never divide by zero.
        if (screenWidth == 0 || screenHeight == 0)
        {
            return;
        }

        var (width, height) = value.GetPreviewSize();

        if (width == 0 || height == 0)
        {
            return;
        }

        // The larger ratio wins, so the scaled preview covers the screen. Example: a 400x800
        // screen and a 480x640 preview give ratios of 0.83 and 1.25, so the camera becomes 600x800
        // and overflows sideways.
        float prewRatio = screenWidth / width;
        float screenRatio = screenHeight / height;

        float cameraWidth;
        float cameraHeight;
        
        if (prewRatio > screenRatio)
        {
            cameraWidth = screenWidth;
            cameraHeight = prewRatio * height;
        }
        else
        {
            cameraWidth = screenRatio * width;
            cameraHeight = screenHeight;
        }

        // Comparing with the current size avoids calling Layout when nothing changed.
        _camera.LayoutParams.TryGetWidth(out var prevWidth);
        _camera.LayoutParams.TryGetHeight(out var prevHeight);

        if (prevWidth == cameraWidth && prevHeight == cameraHeight)
        {
            return;
        }

        if (float.IsNaN(cameraWidth) || float.IsNaN(cameraHeight))
        {
            return;
        }

        _camera.LayoutParams.WithSize(cameraWidth, cameraHeight);
        Layout();
    }
}
