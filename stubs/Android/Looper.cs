// Stand-in for .NET for Android: the main looper (one thread with a SynchronizationContext, on which
// the app runs and input arrives) and the platform version.
using System.Collections.Concurrent;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new();

        public static Looper MainLooper { get; } = new();

        Looper()
        {
            new Thread(Loop) { IsBackground = true, Name = "main" }.Start();
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Logs and goes on with the next action; on Android an uncaught exception on
                    // the main thread ends the app.
                    Console.Error.WriteLine(e);
                }
            }
        }

        /// <summary>Queues the action to run on the looper's thread.</summary>
        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the function on the looper's thread and hands back its result.</summary>
        public Task<T> RunAsync<T>(Func<T> function)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    tcs.SetResult(function());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        public Task RunAsync(Action action) => RunAsync(() => { action(); return true; });

        sealed class LooperSynchronizationContext(Looper looper) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always 34 here; Android reports the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}
