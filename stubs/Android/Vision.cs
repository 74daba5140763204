// Stand-in for .NET for Android: Google Play services Vision (Android.Gms.Vision) and Android.Util.SparseArray.
// Barcode detection hands the frame's luminance to ZXing.Net; text recognition (OCR) is not operational and finds no text.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Java.Nio;
using ZXing;
using ZXing.Common;

namespace Android.Util
{
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> _items = new();

        public void Append(int key, Java.Lang.Object value) => _items[key] = value;

        public int Size() => _items.Count;

        public Java.Lang.Object ValueAt(int index) => _items.Values[index];
    }
}

namespace Android.Gms.Vision
{
    public enum FrameRotation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public class Frame : Java.Lang.Object
    {
        internal ByteBuffer? Data;
        internal int Width, Height;

        public class Builder : Java.Lang.Object
        {
            readonly Frame _frame = new();

            /// <summary>
            /// The id, timestamp and rotation are dropped here, while Vision keeps them in the
            /// frame's metadata and its detectors take the rotation into account.
            /// </summary>
            public Builder SetId(int id) => this;

            public Builder SetTimestampMillis(long millis) => this;

            public Builder SetRotation(FrameRotation rotation) => this;

            public Builder SetImageData(ByteBuffer data, int width, int height, int format)
            {
                _frame.Data = data;
                _frame.Width = width;
                _frame.Height = height;
                return this;
            }

            public Frame Build() => _frame;
        }
    }

    public abstract class Detector : Java.Lang.Object
    {
        public virtual bool IsOperational => true;

        public abstract SparseArray Detect(Frame frame);

        /// <summary>Frees the detector; the stand-in's detectors hold nothing native.</summary>
        public void Release() { }

        public class Detections : Java.Lang.Object
        {
            public SparseArray DetectedItems { get; } = new();
        }

        public interface IProcessor : Android.Runtime.IJavaObject
        {
            void ReceiveDetections(Detections detections);

            void Release();
        }
    }

    public abstract class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int id, Java.Lang.Object item) { }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item) { }
    }

    public static class MultiProcessor
    {
        public interface IFactory : Android.Runtime.IJavaObject
        {
            Tracker Create(Java.Lang.Object item);
        }
    }

    public class MultiDetector : Detector
    {
        readonly List<Detector> _detectors;

        MultiDetector(List<Detector> detectors)
        {
            _detectors = detectors;
        }

        public override bool IsOperational => _detectors.All(detector => detector.IsOperational);

        public override SparseArray Detect(Frame frame)
        {
            var all = new SparseArray();
            foreach (var detector in _detectors)
            {
                var found = detector.Detect(frame);
                for (int i = 0; i < found.Size(); i++)
                    all.Append(all.Size(), found.ValueAt(i));
            }
            return all;
        }

        public class Builder : Java.Lang.Object
        {
            readonly List<Detector> _detectors = new();

            public Builder Add(Detector detector)
            {
                _detectors.Add(detector);
                return this;
            }

            public MultiDetector Build() => new(_detectors);
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        public string DisplayValue { get; }

        public Point[] CornerPoints { get; }

        internal Barcode(string displayValue, Point[] cornerPoints)
        {
            DisplayValue = displayValue;
            CornerPoints = cornerPoints;
        }
    }

    public class BarcodeDetector : Detector
    {
        readonly BarcodeReaderGeneric _reader = new() { Options = { TryHarder = true } };

        BarcodeDetector() { }

        public override SparseArray Detect(Frame frame)
        {
            var detections = new SparseArray();
            if (frame.Data == null)
                return detections;
            var luminance = new PlanarYUVLuminanceSource(frame.Data.Array, frame.Width, frame.Height, 0, 0, frame.Width, frame.Height, false);
            var results = _reader.DecodeMultiple(luminance) ?? [];
            foreach (var result in results)
                detections.Append(detections.Size(), new Barcode(result.Text, Corners(result.ResultPoints)));
            return detections;
        }

        static Point[] Corners(ResultPoint[] points)
        {
            // The corners are the upright box around ZXing's result points, which for a QR code
            // are its finder pattern centres rather than the code's own corners that Vision
            // reports; for a linear code whose points share a row, top equals bottom.
            int left = (int)points.Min(p => p.X), right = (int)points.Max(p => p.X);
            int top = (int)points.Min(p => p.Y), bottom = (int)points.Max(p => p.Y);
            return [new(left, top), new(right, top), new(right, bottom), new(left, bottom)];
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public BarcodeDetector Build() => new();
        }
    }
}

namespace Android.Gms.Vision.Texts
{
    public class TextBlock : Java.Lang.Object
    {
        public string Value { get; } = "";

        public Point[] GetCornerPoints() => [];
    }

    public class TextRecognizer : Detector
    {
        TextRecognizer() { }

        public override bool IsOperational => false;

        public override SparseArray Detect(Frame frame) => new();

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public TextRecognizer Build() => new();
        }
    }
}
