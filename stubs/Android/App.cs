// Stand-in for .NET for Android: the application and activity classes, bundles and the display
// metrics of the device (a 360 x 640 screen at density 1).
namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    public class Application : Android.Content.Context
    {
        public Application()
        {
            Context = this;
        }

        public static Android.Content.Context Context { get; private set; } = null!;

        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new();

        /// <summary>Whether the activity was asked to finish (the app quits).</summary>
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Only sets IsFinishing here; Android also finishes this activity and those below it in
        /// the task.
        /// </summary>
        public void FinishAffinity() => IsFinishing = true;

        /// <summary>Asks the user for the permissions; the host grants or denies them in Context.DeniedPermissions.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }

        protected virtual void OnCreate(Android.OS.Bundle? savedInstanceState) { }

        /// <summary>Android starts the activity.</summary>
        public void PerformCreate(Android.OS.Bundle? savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; } = 360;

        public int HeightPixels { get; } = 640;

        public float Density { get; } = 1;
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new();
    }
}

namespace Android.OS
{
    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Only logs here; Android's Vibrator vibrates the device.
        /// </summary>
        public void Vibrate(long milliseconds) => Android.Util.Log.Info("Vibrator", $"{milliseconds} ms");
    }
}

namespace Android.Util
{
    /// <summary>The device log (logcat): lines go to the host's error output.</summary>
    public static class Log
    {
        public static int Info(string tag, string message)
        {
            Console.Error.WriteLine($"I/{tag}: {message}");
            return 0;
        }
    }
}

namespace Android.Media
{
    /// <summary>Plays a sound file: a device stand-in, it checks the file and logs it; the sound ends at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string? _path;

        public void SetDataSource(string path) => _path = path;

        public void Prepare()
        {
            if (!File.Exists(_path))
                throw new FileNotFoundException(_path);
        }

        public event EventHandler? Completion;

        public void Start()
        {
            Android.Util.Log.Info("MediaPlayer", $"playing {Path.GetFileName(_path)}");
            Android.OS.Looper.MainLooper.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Release() => Android.Util.Log.Info("MediaPlayer", $"released {Path.GetFileName(_path)}");
    }
}
