// Stand-in for .NET for Android: Android.Hardware.Camera, as a device. It has one back camera; while a
// preview runs it fills the callback buffers with NV21 frames of the picture file that the host names
// in Camera.Picture (scaled to fit the preview, grey around it), about ten a second, on the main looper.
using Android.Graphics;
using Android.OS;
using Android.Views;
using StbImageSharp;

namespace Android.Hardware
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    public class Camera : Java.Lang.Object
    {
        const int PreviewWidth = 1280, PreviewHeight = 720;

        /// <summary>The picture file that the camera sees (set by the host); grey when none.</summary>
        public static string? Picture { get; set; }

        /// <summary>Whether the device's flash light is lit.</summary>
        public static bool TorchLit { get; private set; }

        readonly Queue<byte[]> _buffers = new();
        Parameters _parameters = new();
        IPreviewCallback? _previewCallback;
        Timer? _preview;

        Camera() { }

        public static int NumberOfCameras => 1;

        public static void GetCameraInfo(int cameraId, CameraInfo info)
        {
            info.Facing = CameraFacing.Back;
            info.Orientation = 0;
        }

        /// <summary>
        /// Any id opens a new camera, and the call never fails here; real Android throws a
        /// RuntimeException when the camera is in use or cannot be reached.
        /// </summary>
        public static Camera Open(int cameraId) => new();

        public Parameters GetParameters() => _parameters.Copy();

        public void SetParameters(Parameters parameters)
        {
            _parameters = parameters.Copy();
            TorchLit = parameters.FlashMode == Parameters.FlashModeTorch;
        }

        /// <summary>
        /// Does nothing here, while real Android sets the rotation of the shown preview.
        /// </summary>
        public void SetDisplayOrientation(int degrees) { }

        /// <summary>
        /// Ignores the holder, and frames flow without any surface; real Android draws the preview
        /// onto this surface.
        /// </summary>
        public void SetPreviewDisplay(ISurfaceHolder holder) { }

        public void SetPreviewCallbackWithBuffer(IPreviewCallback? callback)
        {
            lock (_buffers)
                _previewCallback = callback;
        }

        public void AddCallbackBuffer(byte[] buffer)
        {
            lock (_buffers)
                _buffers.Enqueue(buffer);
        }

        public void StartPreview()
        {
            _preview ??= new Timer(_ => DeliverFrame(), null, 100, 100);
        }

        public void StopPreview()
        {
            _preview?.Dispose();
            _preview = null;
        }

        public void Release()
        {
            StopPreview();
            TorchLit = false;
        }

        public void AutoFocus(IAutoFocusCallback callback)
        {
            // Always reports success here, unlike real Android, where focusing can fail and report
            // false.
            Looper.MainLooper.Post(() => callback.OnAutoFocus(true, this));
        }

        void DeliverFrame()
        {
            IPreviewCallback? callback;
            byte[]? buffer;
            lock (_buffers)
            {
                callback = _previewCallback;
                if (callback == null || !_buffers.TryDequeue(out buffer))
                    return;
            }
            FillNv21(buffer, Picture);
            Looper.MainLooper.Post(() => callback.OnPreviewFrame(buffer, this));
        }

        static void FillNv21(byte[] buffer, string? picture)
        {
            int frameSize = PreviewWidth * PreviewHeight;
            Array.Fill(buffer, (byte)128, 0, Math.Min(buffer.Length, frameSize * 3 / 2));
            if (picture == null || !File.Exists(picture))
                return;

            ImageResult image;
            using (var stream = File.OpenRead(picture))
                image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlue);

            var scale = Math.Min((float)PreviewWidth / image.Width, (float)PreviewHeight / image.Height);
            int width = (int)(image.Width * scale), height = (int)(image.Height * scale);
            int left = (PreviewWidth - width) / 2, top = (PreviewHeight - height) / 2;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int source = 3 * ((int)(y / scale) * image.Width + (int)(x / scale));
                    int r = image.Data[source], g = image.Data[source + 1], b = image.Data[source + 2];
                    int px = left + x, py = top + y;
                    buffer[py * PreviewWidth + px] = (byte)Math.Clamp((66 * r + 129 * g + 25 * b + 128 >> 8) + 16, 0, 255);
                    if (px % 2 == 0 && py % 2 == 0)
                    {
                        int chroma = frameSize + py / 2 * PreviewWidth + px;
                        buffer[chroma] = (byte)Math.Clamp((112 * r - 94 * g - 18 * b + 128 >> 8) + 128, 0, 255);
                        buffer[chroma + 1] = (byte)Math.Clamp((-38 * r - 74 * g + 112 * b + 128 >> 8) + 128, 0, 255);
                    }
                }
            }
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing;
            public int Orientation;
        }

        public class Size : Java.Lang.Object
        {
            public int Width;
            public int Height;
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FocusModeAuto = "auto";
            public const string FlashModeTorch = "torch";
            public const string FlashModeOff = "off";

            /// <summary>
            /// Always 1280 by 720, with no setter; real Android lets the app pick among the
            /// device's supported sizes.
            /// </summary>
            public Size PreviewSize { get; private set; } = new() { Width = PreviewWidth, Height = PreviewHeight };

            public IList<string> SupportedFocusModes { get; } = [FocusModeAuto];

            public string? FocusMode { get; set; }

            public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;

            public string? FlashMode { get; set; } = FlashModeOff;

            internal Parameters Copy() => (Parameters)MemberwiseClone();
        }

        public interface IAutoFocusCallback : Android.Runtime.IJavaObject
        {
            void OnAutoFocus(bool success, Camera camera);
        }

        public interface IPreviewCallback : Android.Runtime.IJavaObject
        {
            void OnPreviewFrame(byte[] data, Camera camera);
        }
    }
}
