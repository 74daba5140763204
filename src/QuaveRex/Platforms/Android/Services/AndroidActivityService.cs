/*
 * Holds the app's current Android activity for the platform services: MainActivity sets it each
 * time it is created, and readers poll Activity, listen to ActivityChanged, or await the first
 * one.
 */
using Android.App;

namespace AK.Droid
{
    /// <summary>The app's current activity, handed in by MainActivity when Android starts it.</summary>
    public class AndroidActivityService
    {
        readonly TaskCompletionSource<Activity> _activity = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public static AndroidActivityService Instance { get; } = new();

        public event Action? ActivityChanged;

        public Activity? Activity { get; private set; }

        public void SetActivity(Activity activity)
        {
            Activity = activity;
            // TrySetResult completes the task only for the first activity; later calls leave it
            // unchanged.
            _activity.TrySetResult(activity);
            ActivityChanged?.Invoke();
        }

        public Task<Activity> GetActivityAsync() => _activity.Task;
    }
}
