/*
 * Wraps actions and observables so that an analytics event is logged through TrackerComponent each
 * time they run.
 */
using System;

namespace Misalio
{
    public static class TrackerComponentExtensions
    {

        public static Action MakeTracking<TValue1>
            (this Action action, TrackerComponent tracker, string eventName, string key1, Func<TValue1> value1)
        {
            return () => {
                // value1 is called on every run, not when the wrapper is made, so the logged value
                // is the current one; the event is logged before the action runs.
                tracker.TrackEvent(eventName, key1, value1().ToString());
                action();
            };
        }

        public static Action MakeTracking(this Action action, TrackerComponent tracker, string eventName)
        {
            return () => {
                tracker.TrackEvent(eventName);
                action();
            };
        }

        /// <summary>
        /// Same as the overload above, only with the tracker as the extended argument, for calling
        /// on a tracker.
        /// </summary>
        public static Action MakeTracking(this TrackerComponent tracker, string eventName, Action action)
        {
            return () => {
                tracker.TrackEvent(eventName);
                action();
            };
        }

        public static IObservable<T> MakeTracking<T>(this IObservable<T> obs, TrackerComponent tracker, string eventName)
        {

            // The event is logged once for each element, and for each subscription, because Select
            // runs per subscriber; elements pass through unchanged.
            return System.Reactive.Linq.Observable.Select(
                obs, it => { tracker.TrackEvent(eventName); return it; });
        }
        

    }
}
