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

        /// <summary>Permissions the user has not granted (set by the host).</summary>
        public static HashSet<string> DeniedPermissions { get; } = new();

        public Res.Resources Resources { get; } = new();

        public Permission CheckSelfPermission(string permission)
        {
            return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        public Java.Lang.Object? GetSystemService(string name)
        {
            return name == WindowService ? new WindowManager() : null;
        }
    }
}
