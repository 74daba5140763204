/*
 * Decodes an image stream into a mutable Android bitmap. The bitmap is returned as `object` for
 * callers that are not tied to Android.
 */
using System.IO;
using System.Runtime.Versioning;
using Android.Graphics;

namespace Utils;

[SupportedOSPlatform("android")]
public class ImageUtils_Android
{
    public static object? FromStream(Stream stream)
    {
        return BitmapFactory.DecodeStream(stream, null, new BitmapFactory.Options { InMutable = true });
    }
}
