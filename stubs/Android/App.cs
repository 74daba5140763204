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
        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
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
