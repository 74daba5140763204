/*
 * Ean13 draws a 400 by 200 EAN-13 barcode for the given 13 digits as a greyscale PNG in the temp
 * folder and returns its path, which the camera tests set as Camera.Picture.
 */
using StbImageWriteSharp;
using ZXing;
using ZXing.OneD;

namespace QuaveRex.Tests;

/// <summary>Pictures for the camera to see, made with ZXing's writer.</summary>
static class Pictures
{
    public static string Ean13(string isbn13)
    {
        var matrix = new EAN13Writer().encode(isbn13, BarcodeFormat.EAN_13, 400, 200);
        var pixels = new byte[matrix.Width * matrix.Height];
        for (int y = 0; y < matrix.Height; y++)
            for (int x = 0; x < matrix.Width; x++)
                pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
        var path = Path.Combine(Path.GetTempPath(), $"quaverex-{isbn13}.png");
        using var file = File.Create(path);
        new ImageWriter().WritePng(pixels, matrix.Width, matrix.Height, ColorComponents.Grey, file);
        return path;
    }
}
