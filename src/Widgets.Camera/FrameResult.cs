using System.Text.RegularExpressions;
using Widgets.Core;

namespace Widgets.Camera
{
    /// <summary>
    /// A camera frame with what the detectors found in it. Pixels are not stored here but read
    /// through the given function.
    /// </summary>
    public class FrameResult
    {
        readonly int _width;
        readonly int _height;
        readonly int _rotation;
        readonly Func<int, int, RgbaColor> _getPixel;

        public readonly DetectorResult? DetectorResult;

        public FrameResult(DetectorResult? detectorResult, int width, int height, int rotation, Func<int, int, RgbaColor> getPixel)
        {
            DetectorResult = detectorResult;
            _width = width;
            _height = height;
            _rotation = rotation;
            _getPixel = getPixel;
        }

        /// <summary>The frame's size as it is shown, turned by the camera's rotation.</summary>
        public (int width, int height) GetPreviewSize()
        {
            // A 640×480 frame at rotation 90 or 270 gives (480, 640); any other rotation, 180
            // included, keeps (640, 480).
            return _rotation == 90 || _rotation == 270 ? (_height, _width) : (_width, _height);
        }

        /// <summary>
        /// Strings that may be ISBNs: each barcode's value, and each run of 10 to 13 digits (or X) in the
        /// text blocks, with the spaces and dashes between them left out.
        /// </summary>
        public IEnumerable<string> GetIsbnList()
        {
            if (DetectorResult == null)
                yield break;
            // Barcode values come first and are not filtered; text matches follow.
            foreach (var barcode in DetectorResult.Barcodes)
                yield return barcode.Text;
            foreach (var block in DetectorResult.TextBlocks)
                foreach (Match match in Regex.Matches(block.Text, @"[0-9][0-9 \-]{8,}[0-9Xx]"))
                    yield return Regex.Replace(match.Value, @"[ \-]", "");
        }
    }

    public class DetectorResult
    {
        public readonly int CameraWidth;
        public readonly int CameraHeight;
        public readonly TextBlock[] TextBlocks;
        public readonly Barcode[] Barcodes;

        public DetectorResult(int cameraWidth, int cameraHeight, IEnumerable<TextBlock> textBlocks, IEnumerable<Barcode> barcodes)
        {
            CameraWidth = cameraWidth;
            CameraHeight = cameraHeight;
            // ToArray runs the conversions once, so later reads of the arrays do not enumerate the
            // sources again.
            TextBlocks = textBlocks.ToArray();
            Barcodes = barcodes.ToArray();
        }

        public record TextBlock(string Text, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);

        public record Barcode(string Text, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);
    }
}
