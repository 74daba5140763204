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

    public uint GetRgbaPixel(int x, int y)
    {
      if (Format==Android.Graphics.ImageFormatType.Nv21)
      {
        int width = Width;
        int height = Height;
        byte y1 = Bytes[x + y * width];
        int pos = width * height + (x/2) *2 + (y/2) *width;
        byte u = Bytes[pos];
        byte v = Bytes[pos+1];
        return (uint)(YuvToRgb(y1, v, u) << 8 | 255);
      }
      return 0;
    }

    private int YuvToRgb(byte sy, byte su, byte sv)
    {
      int d1 = 255 & sy;
      int c1 = d1 - 16;
      if (c1 < 0)
      {
        c1 = 0;
      }

      int c3 = (255 & sv) - 128;
      int c2 = (255 & su) - 128;
      int i = 1192 * c1;
      int d2 = i + 1634 * c3;
      int d3 = i - 833 * c3 - 400 * c2;
      int d4 = i + 2066 * c2;
      if (d2 < 0)
      {
        d2 = 0;
      }
      else if (d2 > 262143)
      {
        d2 = 262143;
      }

      if (d3 < 0)
      {
        d3 = 0;
      }
      else if (d3 > 262143)
      {
        d3 = 262143;
      }

      if (d4 < 0)
      {
        d4 = 0;
      }
      else if (d4 > 262143)
      {
        d4 = 262143;
      }

      return d2 << 6 & 16711680 | d3 >> 2 & '\uff00' | d4 >> 10 & 255;
    }
  }
}
