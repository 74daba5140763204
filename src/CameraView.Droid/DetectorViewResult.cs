/*
 * Plain result types passed out of the scanner view. DetectorViewResult copies the found text
 * blocks and barcodes, each with a value and four corner points, into arrays alongside the preview
 * size. FrameViewResult adds the raw frame bytes, size, rotation and format, and can read a single
 * pixel as RGBA when the format is NV21.
 */
using System.Collections.Generic;
using System.Linq;

namespace CameraView.Droid
{
  public class DetectorViewResult
  {
    public readonly int CameraWidth;
    public readonly int CameraHeight;
    public readonly TextBlock[] TextBlocks;
    public readonly Barcode[] Barcodes;

    public DetectorViewResult(int cameraWidth, int cameraHeight, IEnumerable<TextBlock> textBlocks, IEnumerable<Barcode> barcodes)
    {
      CameraWidth = cameraWidth;
      CameraHeight = cameraHeight;
      TextBlocks = textBlocks.ToArray();
      Barcodes = barcodes.ToArray();
    }

    public class TextBlock
    {
      public readonly string Text;
      public readonly (int x, int y) P1;
      public readonly (int x, int y) P2;
      public readonly (int x, int y) P3;
      public readonly (int x, int y) P4;

      public TextBlock(string text, (int x, int y) p1, (int x, int y) p2, (int x, int y) p3, (int x, int y) p4)
      {
        Text = text;
        P1 = p1;
        P2 = p2;
        P3 = p3;
        P4 = p4;
      }

      /// <summary>
      /// Uses the first four corners; a shorter array throws IndexOutOfRangeException.
      /// </summary>
      public TextBlock(string text, (int x, int y)[] corners) : this(text, corners[0], corners[1], corners[2], corners[3])
      {
      }
    }

    public class Barcode
    {
      public readonly string Value;
      public readonly (int x, int y) P1;
      public readonly (int x, int y) P2;
      public readonly (int x, int y) P3;
      public readonly (int x, int y) P4;

      public Barcode(string value, (int x, int y) p1, (int x, int y) p2, (int x, int y) p3, (int x, int y) p4)
      {
        Value = value;
        P1 = p1;
        P2 = p2;
        P3 = p3;
        P4 = p4;
      }

      public Barcode(string value, (int x, int y)[] corners) : this(value, corners[0], corners[1], corners[2], corners[3])
      {
      }
    }
  }
  public class FrameViewResult
  {
    public readonly int Width;
    public readonly int Height;
    public readonly int Rotation;
    public readonly byte[] Bytes;
    public readonly Android.Graphics.ImageFormatType Format;
    public readonly DetectorViewResult DetectorResult;
    public FrameViewResult(DetectorViewResult detectorResult, int width, int height, int rotation, byte[] bytes, Android.Graphics.ImageFormatType format)
    {
      DetectorResult = detectorResult;
      Width = width;
      Height = height;
      Rotation = rotation;
      Bytes = bytes;
      Format = format;
    }

    /// <summary>
    /// NV21 stores Width×Height luma bytes, then one interleaved V,U pair per 2×2 block. For Width
    /// 4, Height 2 and pixel (3, 1), luma is at 3 + 4 = 7 and chroma at 8 + 2 + 0 = 10, so V is
    /// byte 10 and U is byte 11. The RGB value is shifted up a byte with alpha 255 in the low byte,
    /// and other formats give 0.
    /// </summary>
    public uint GetRgbaPixel(int x, int y)
    {
      if (Format==Android.Graphics.ImageFormatType.Nv21)
      {
        byte y1 = Bytes[x + y * Width];
        int pos = Width * Height + (x/2) *2 + (y/2) *Width;
        byte v = Bytes[pos];
        byte u = Bytes[pos+1];
        return (uint)(YuvToRgb(y1, u, v) << 8 | 255);
      }
      return 0;
    }

    /// <summary>
    /// Fixed-point conversion with 10 fractional bits, with each channel clamped to 0–262143 (18
    /// bits) and its top 8 bits packed as 0xRRGGBB. Luma 235 with U = V = 128 gives 1192 × 219 =
    /// 261048, which is 254 per channel.
    /// </summary>
    private int YuvToRgb(byte sy, byte su, byte sv)
    {
      int luma = 255 & sy;
      int y = luma - 16;
      if (y < 0)
      {
        y = 0;
      }

      int v = (255 & sv) - 128;
      int u = (255 & su) - 128;
      int y1192 = 1192 * y;
      int r = y1192 + 1634 * v;
      int g = y1192 - 833 * v - 400 * u;
      int b = y1192 + 2066 * u;
      if (r < 0)
      {
        r = 0;
      }
      else if (r > 262143)
      {
        r = 262143;
      }

      if (g < 0)
      {
        g = 0;
      }
      else if (g > 262143)
      {
        g = 262143;
      }

      if (b < 0)
      {
        b = 0;
      }
      else if (b > 262143)
      {
        b = 262143;
      }

      return r << 6 & 0xff0000 | g >> 2 & 0xff00 | b >> 10 & 255;
    }
  }
}
