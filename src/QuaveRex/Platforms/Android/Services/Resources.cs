/*
 * Gives the widgets and the sound service access to embedded files, images and fonts through
 * Android. EmbeddedResourceService searches each profile's assembly for a resource whose name ends
 * with the requested name. ImageFactoryWrapper turns streams into bitmaps and typefaces, wrapped
 * as IImage and IFont.
 */
using System.Reflection;
using Android.Graphics;
using Widgets.Core;

namespace AK.Droid
{
    /// <summary>Where the app's embedded files are: an assembly.</summary>
    public class AppEmbeddedResourceProfile
    {
        public Assembly Assembly => typeof(QuaveRex.MisalioResourceAssemblyType).Assembly;
    }

    /// <summary>Opens the app's embedded files by their names.</summary>
    public class EmbeddedResourceService
    {
        readonly AppEmbeddedResourceProfile[] _profiles;

        public EmbeddedResourceService(AppEmbeddedResourceProfile[] profiles)
        {
            _profiles = profiles;
        }

        public Stream? Open(string name)
        {
            // Profiles are searched in order and the first name with that ending wins, so
            // "beep.mp3" finds a resource named "X.Sounds.beep.mp3"; when nothing matches, the
            // result is null.
            foreach (var assembly in _profiles.Select(p => p.Assembly))
                if (assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name)) is { } resource)
                    return assembly.GetManifestResourceStream(resource);
            return null;
        }
    }

    sealed class BitmapImage(Bitmap bitmap) : IImage
    {
        public Bitmap Bitmap { get; } = bitmap;
    }

    sealed class TypefaceFont(Typeface typeface) : IFont
    {
        public (float Width, float Height) MeasureText(string text, float fontSize)
        {
            var paint = new Paint { TextSize = fontSize };
            paint.SetTypeface(typeface);
            var lines = (text ?? "").Split('\n');
            // Width is that of the widest line and height is the line count times the font's
            // spacing; for example, "ab\ncde" is two lines high, and null text measures as one
            // empty line.
            return (lines.Max(paint.MeasureText), lines.Length * paint.FontSpacing);
        }
    }

    /// <summary>Images and fonts for the widgets, made by Android.</summary>
    public class ImageFactoryWrapper : IImageFactory
    {
        readonly AndroidActivityService _activityService;

        public ImageFactoryWrapper(AndroidActivityService activityService)
        {
            _activityService = activityService;
        }

        public IFont LoadFont(Stream stream)
        {
            // The stream is copied to a uniquely named cache file because the typeface is loaded
            // from a path; the finally block deletes the file even when loading throws.
            var path = System.IO.Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, $"font-{Guid.NewGuid():N}.ttf");
            using (var file = File.Create(path))
                stream.CopyTo(file);
            try
            {
                return new TypefaceFont(Typeface.CreateFromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        public IImage? FromStream(Stream stream) =>
            BitmapFactory.DecodeStream(stream, null, new BitmapFactory.Options()) is { } bitmap ? new BitmapImage(bitmap) : null;

        public IFont GetDefaultFont() => new TypefaceFont(Typeface.Default);
    }
}

namespace QuaveRex
{
    /// <summary>The assembly that holds the app's images, fonts, sounds and pages.</summary>
    public class MisalioResourceAssemblyType
    {
    }
}
