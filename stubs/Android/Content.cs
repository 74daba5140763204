// Stand-in for .NET for Android: Context and permissions. Every permission is granted unless the host
// denies it in Context.DeniedPermissions.
using Android.Content.PM;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string VibratorService = "vibrator";

        /// <summary>The app's data folder on the device (set by the host).</summary>
        public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "quaverex");

        /// <summary>The activities started through <see cref="StartActivity"/>, the newest last.</summary>
        public static List<Intent> StartedActivities { get; } = new();

        /// <summary>
        /// A fixed name whatever the app, unlike real Android, which gives the app's own package.
        /// </summary>
        public string PackageName => "com.example.app";

        public Java.IO.File FilesDir => Java.IO.File.Directory(Path.Combine(DataDirectory, "files"));

        public Java.IO.File CacheDir => Java.IO.File.Directory(Path.Combine(DataDirectory, "cache"));

        /// <summary>
        /// Only records the intent; real Android launches the activity, and throws
        /// ActivityNotFoundException when nothing handles it.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }

        /// <summary>Permissions the user has not granted (set by the host).</summary>
        public static HashSet<string> DeniedPermissions { get; } = new();

        public Res.Resources Resources { get; } = new();

        public Permission CheckSelfPermission(string permission)
        {
            return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        public Java.Lang.Object? GetSystemService(string name)
        {
            // Only the window and vibrator services exist here; real Android also gives its other
            // system services where this gives null.
            return name switch
            {
                WindowService => new WindowManager(),
                VibratorService => new Android.OS.Vibrator(),
                _ => null,
            };
        }
    }
}

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _value;

        Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string value) => new(value);

        public override string ToString() => _value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }

        internal static File Directory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new File(path);
        }
    }
}
