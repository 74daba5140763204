/*
 * Shows a back-camera preview and feeds its NV21 frames to barcode and text detectors, raising
 * FrameReady with each result. Surface creation or change opens the camera through UpdateCamera,
 * and surface destruction releases it. The permission monitor calls UpdateCamera again once
 * permission is granted. Frames arrive through the buffer callback, are throttled and analysed on
 * a worker thread, and their buffer is then handed back to the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Gms.Vision.Texts;
using Android.Hardware;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Nio;

namespace CameraView.Droid
{
  /// <summary>
  /// Selects the built-in detector in ProcessFrame. None skips detection and yields null.
  /// </summary>
  public enum CameraScannerViewMode
  {
    None,
    BarcodeOnly,
    TextOnly,
    BarcodeAndText,
  }

  public class CameraScannerView : SurfaceView
  {
    private readonly SurfaceHolderCallbackAdapter _holderCallback;
    private readonly PreviewCallbackAdapter _callbackWithBuffer;
    private readonly CameraPermissionMonitor _permissionMonitor = new CameraPermissionMonitor();

    private readonly Detector _barcodeAndTextDetector;
    private readonly Detector _barcodeDetector;
    private readonly Detector _textDetector;
    private CameraScannerViewMode _mode;
    private readonly DateTime _startTime = DateTime.Now;
    private Android.Hardware.Camera _camera;
    /// <summary>
    /// Degrees from SetupRotation. It sets the frame rotation and, in Xy, decides whether width and
    /// height swap.
    /// </summary>
    private int _rotation;

    private double _detectionPerSecondsLimit = 5;
    public double DetectionPerSecondsLimit
    {
      get
      {
        return _detectionPerSecondsLimit;
      }
      set
      {
        // Clamped to at least 0.1 so the 1/limit wait in ProcessFrameAsync stays finite, at most
        // ten seconds. The default of 5 gives 0.2 s.
        _detectionPerSecondsLimit = Math.Max(0.1, value);
      }
    }
    private int _frameId;
    public bool IsOperational;

    private bool _procesing;
    /// <summary>
    /// Earliest time the next analysis may start.
    /// </summary>
    private DateTime _processingTimeLimit;

    /// <summary>
    /// When set, every frame goes to it instead of the built-in detectors.
    /// </summary>
    public IExternalDetector ExternalDetector;

    public event Action<FrameViewResult> FrameReady;

    public CameraScannerView(Context context)
      : base(context)
    {
      SetBackgroundColor(new Color(130, 130, 136));
      _holderCallback = new SurfaceHolderCallbackAdapter(OnSurfaceCreated, OnSurfaceChanged, OnSurfaceDestroyed);
      _callbackWithBuffer = new PreviewCallbackAdapter(OnPreviewFrameCallback);

      _barcodeDetector = CreateBarcodeDetector(context);
      _textDetector = CreateTextDetector(context);
      _barcodeAndTextDetector = CreateBarcodeAndTextDetector(context);
      // Matches what SetScanMode reports for None and BarcodeOnly.
      IsOperational = _barcodeDetector.IsOperational;

      Holder.AddCallback(_holderCallback);
      _permissionMonitor.Changed += UpdateCamera;
    }

    /// <summary>
    /// Releases only the detectors; the camera is released in OnSurfaceDestroyed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _barcodeDetector.Release();
        _textDetector.Release();
        _barcodeAndTextDetector.Release();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Start is ignored while polling already runs, and UpdateCamera keeps an open camera, so
    /// repeated surface events open nothing twice.
    /// </summary>
    private void OnSurfaceCreated(ISurfaceHolder holder)
    {
      _permissionMonitor.Start(Context);
      UpdateCamera();
    }

    private void OnSurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
    {
      _permissionMonitor.Start(Context);
      UpdateCamera();
    }

    private void OnSurfaceDestroyed(ISurfaceHolder holder)
    {
      _permissionMonitor.Stop();
      if (_camera != null)
      {
        _camera.StopPreview();
        _camera.SetPreviewCallbackWithBuffer(null);
        _camera.Release();
        // A null _camera also ends the StartAutoFocus loop and stops buffers from being re-queued.
        _camera = null;
      }
    }

    /// <summary>
    /// Opens a camera only when none is open. Without one, for example before permission is
    /// granted, the view shows flat grey. With one, the background is cleared so the preview shows.
    /// </summary>
    private void UpdateCamera()
    {
      if (_camera == null)
      {
        (_camera, _rotation) = CreateAndInitCamera(Context, _callbackWithBuffer, Holder);
        if (_camera != null)
        {
          StartAutoFocus(_camera);
        }
      }
      if (_camera != null)
      {
        SetBackgroundDrawable(null);
      }
      else
      {
        SetBackgroundColor(new Color(130, 136, 130));
      }
    }

    /// <summary>
    /// Returns (null, 0) when permission is missing or any step throws, releasing a partly opened
    /// camera. Buffers are sized from the preview size read before NV21 is set.
    /// </summary>
    private static (Android.Hardware.Camera camera, int rotation) CreateAndInitCamera(Context context, PreviewCallbackAdapter previewCallback, ISurfaceHolder holder)
    {
      Android.Hardware.Camera camera = null;
      try
      {
        if (!CameraPermissionMonitor.HasPermission(context))
        {
          return default;
        }

        (camera, var rotation) = CreateCamera(context);
        var parameters = camera.GetParameters();

        var size = parameters.PreviewSize;
        if (parameters.SupportedFocusModes.Contains(Android.Hardware.Camera.Parameters.FocusModeAuto))
        {
          parameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeAuto;
        }
        var format = ImageFormatType.Nv21;
        parameters.PreviewFormat = format;
        camera.SetParameters(parameters);

        // With buffered callbacks the camera only fills queued buffers. Four are queued so frames
        // keep coming while earlier ones are analysed.
        camera.SetPreviewCallbackWithBuffer(previewCallback);
        camera.AddCallbackBuffer(CreatePreviewBuffer(size, format));
        camera.AddCallbackBuffer(CreatePreviewBuffer(size, format));
        camera.AddCallbackBuffer(CreatePreviewBuffer(size, format));
        camera.AddCallbackBuffer(CreatePreviewBuffer(size, format));
        camera.SetPreviewDisplay(holder);
        camera.StartPreview();
        return (camera, rotation);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        camera?.Release();
        return default;
      }
    }

    /// <summary>
    /// Drops the frame while another is being analysed or before the rate limit elapses. The limit
    /// is set when analysis starts, so at 5 per second a 0.3 s analysis lets the next frame start
    /// right after it. The finally clears the busy flag even if detection or a FrameReady handler
    /// throws.
    /// </summary>
    private async Task ProcessFrameAsync(byte[] data, Android.Hardware.Camera camera)
    {
      if (_procesing)
      {
        return;
      }
      if (_processingTimeLimit > DateTime.Now)
      {
        return;
      }

      try
      {
        _procesing = true;
        _processingTimeLimit = DateTime.Now.AddSeconds(1.0 / DetectionPerSecondsLimit);
        var parameters = camera.GetParameters();
        var size = (parameters.PreviewSize.Width, parameters.PreviewSize.Height);
        var format = parameters.PreviewFormat;
        // Detection runs on the thread pool; FrameReady is raised after the await.
        var detectorResult = await Task.Run(() => ProcessFrame(data, size, format));
        var result = new FrameViewResult(detectorResult, size.Width, size.Height, _rotation, data, format);
        FrameReady?.Invoke(result);
      }
      finally
      {
        _procesing = false;
      }
    }

    /// <summary>
    /// The buffer is re-queued only after the FrameReady handlers have run, since FrameViewResult
    /// holds this same array and the camera refills it. After surface destruction the buffer is
    /// dropped.
    /// </summary>
    private async void OnPreviewFrameCallback(byte[] data, Android.Hardware.Camera camera)
    {
      await ProcessFrameAsync(data, camera);
      if (_camera != null)
      {
        _camera.AddCallbackBuffer(data);
      }
    }

    /// <summary>
    /// Exceptions and mode None yield null. An ExternalDetector receives the frame and mode
    /// instead.
    /// </summary>
    private DetectorViewResult ProcessFrame(byte[] data, (int width, int height) size, Android.Graphics.ImageFormatType format)
    {
      try
      {
        if (ExternalDetector != null)
        {
          return ExternalDetector?.Detect(data, size.width, size.height, format, _mode);
        }

        var buffer = ByteBuffer.Wrap(data);
        _frameId++;

        var frame =
          new Android.Gms.Vision.Frame.Builder()
            .SetId(_frameId)
            .SetTimestampMillis((long)(DateTime.Now - _startTime).TotalMilliseconds)
            .SetRotation((FrameRotation)(_rotation / 90))
            .SetImageData(buffer, size.width, size.height, (int)format)
            .Build();

        switch (_mode)
        {
          case CameraScannerViewMode.BarcodeOnly:
            {
              var barcodes = _barcodeDetector.Detect(frame);
              return BuildDetectionResult(size, barcodes);
            }

          case CameraScannerViewMode.TextOnly:
            {
              var texts = _textDetector.Detect(frame);
              return BuildDetectionResult(size, texts);
            }

          case CameraScannerViewMode.BarcodeAndText:
            {
              var texts = _barcodeAndTextDetector.Detect(frame);
              return BuildDetectionResult(size, texts);
            }

          default:
            return null;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        return null;
      }
    }

    /// <summary>
    /// Sorts detections by exact runtime type, ignoring other types and barcodes with an empty
    /// display value. The size goes through Xy, so a 640×480 preview at rotation 90 reports
    /// 480×640.
    /// </summary>
    private DetectorViewResult BuildDetectionResult((int width, int height) previewSize, SparseArray detections)
    {
      var textBlocks = new List<DetectorViewResult.TextBlock>();
      var barcodes = new List<DetectorViewResult.Barcode>();
      for (int i = 0, n = detections.Size(); i < n; i++)
      {
        var detection = detections.ValueAt(i);
        if (detection.GetType() == typeof(TextBlock))
        {
          var textBlock = detection.JavaCast<TextBlock>();
          textBlocks.Add(new DetectorViewResult.TextBlock(textBlock.Value, textBlock.GetCornerPoints().AsSpan().ToArray().Select(p=>(p.X, p.Y)).ToArray()));
        }
        else if (detection.GetType() == typeof(Barcode))
        {
          var barcode = detection.JavaCast<Barcode>();
          if (!string.IsNullOrEmpty(barcode.DisplayValue))
          {
            barcodes.Add(new DetectorViewResult.Barcode(barcode.DisplayValue, barcode.CornerPoints.Select(p => (p.X, p.Y)).ToArray()));
          }
        }
      }
      var nSize = Xy(previewSize.width, previewSize.height);
      return new DetectorViewResult(nSize.x, nSize.y, textBlocks, barcodes);
    }

    /// <summary>
    /// IsOperational then reports the chosen detector's readiness, using the barcode detector for
    /// None.
    /// </summary>
    public void SetScanMode(CameraScannerViewMode mode)
    {
      _mode = mode;
      IsOperational = mode switch
      {
        CameraScannerViewMode.TextOnly => _textDetector.IsOperational,
        CameraScannerViewMode.BarcodeAndText => _barcodeAndTextDetector.IsOperational,
        _ => _barcodeDetector.IsOperational,
      };
    }

    /// <summary>
    /// Does nothing without an open camera; parameter errors are logged, not thrown.
    /// </summary>
    public void SetTorch(bool enable)
    {
      if (_camera != null)
      {
        try
        {
          var p = _camera.GetParameters();
          p.FlashMode = enable ? Android.Hardware.Camera.Parameters.FlashModeTorch : Android.Hardware.Camera.Parameters.FlashModeOff;
          _camera.SetParameters(p);
        }
        catch (Exception e)
        {
          Console.WriteLine(e);
        }
      }
    }

    /// <summary>
    /// After one second, runs an auto-focus pass about once a second, each after the previous one
    /// completes, while this camera is still the current one.
    /// </summary>
    private async void StartAutoFocus(Android.Hardware.Camera camera)
    {
      await Task.Delay(1000);
      while (_camera == camera)
      {
        var callback = new AutoFocusCallbackAdapter();
        _camera.AutoFocus(callback);
        await callback.Completed;
        await Task.Delay(1000);
      }
    }

    private static Detector CreateTextDetector(Context context)
    {
      return new TextRecognizer.Builder(context).Build();
    }

    private static Detector CreateBarcodeDetector(Context context)
    {
      return new BarcodeDetector.Builder(context).Build();
    }

    private static Detector CreateBarcodeAndTextDetector(Context context)
    {
      var textDetector = new TextRecognizer.Builder(context).Build();
      var barcodeDetector = new BarcodeDetector.Builder(context).Build();
      return new MultiDetector.Builder()
        .Add(barcodeDetector)
        .Add(textDetector)
        .Build();
    }

    /// <summary>
    /// Width × height × bits per pixel / 8, rounded up, plus one byte: 640×480 NV21 at 12 bits
    /// gives 460,801.
    /// </summary>
    private static byte[] CreatePreviewBuffer(Android.Hardware.Camera.Size size, Android.Graphics.ImageFormatType format)
    {
      int bitBerPixel = Android.Graphics.ImageFormat.GetBitsPerPixel(format);
      return new byte[(int)(Math.Ceiling(size.Height * size.Width * bitBerPixel / 8.0) + 1)];
    }

    /// <summary>
    /// Opens the first back-facing camera, or returns (null, 0) if there is none.
    /// </summary>
    private static (Android.Hardware.Camera camera, int rotation) CreateCamera(Context activity)
    {
      var cameraId = GetIdForRequestedCamera(CameraFacing.Back);
      if (cameraId == -1)
      {
        return (null, 0);
      }
      var camera = Android.Hardware.Camera.Open(cameraId);
      var rotation = SetupRotation(activity, camera, cameraId);
      Console.WriteLine($"rotation: {rotation}");
      return (camera, rotation);
    }

    /// <summary>
    /// Index of the first camera with the given facing, or -1.
    /// </summary>
    private static int GetIdForRequestedCamera(CameraFacing facing)
    {
      var cameraInfo = new Android.Hardware.Camera.CameraInfo();
      for (var i = 0; i < Android.Hardware.Camera.NumberOfCameras; ++i)
      {
        Android.Hardware.Camera.GetCameraInfo(i, cameraInfo);
        if (cameraInfo.Facing == facing)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Combines sensor orientation with display rotation (0–3 quarter turns) into a preview angle,
    /// applies it and returns it. Sensor 90 with display rotation 1 gives (90 − 90 + 360) % 360 =
    /// 0; rotation 0 gives 90. Front cameras mirror it as 360 − result.
    /// </summary>
    private static int SetupRotation(Context context, Android.Hardware.Camera camera, int cameraIndex)
    {
      var windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
      var info = new Android.Hardware.Camera.CameraInfo();
      Android.Hardware.Camera.GetCameraInfo(cameraIndex, info);
      var rotation = (int)windowManager.DefaultDisplay.Rotation;
      var angle = 90 * rotation;
      var cameraOrientation = info.Orientation;
      var result = (cameraOrientation - angle + 360) % 360;

      if (info.Facing == CameraFacing.Front)
      {
        result = 360 - result;
      }
      camera.SetDisplayOrientation(result);
      return result;
    }

    /// <summary>
    /// Swaps the pair for quarter-turn rotations, turning sensor dimensions into displayed ones.
    /// </summary>
    private (T x, T y) Xy<T>(T x, T y)
    {
      if (_rotation == 90 || _rotation == 270)
      {
        return (y, x);
      }
      else
      {
        return (x, y);
      }
    }

  }
}
