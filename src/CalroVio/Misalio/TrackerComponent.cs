/*
 * Sends named analytics events with zero, one or two string parameters to the injected
 * IAnalyticsService.
 */
using System.Collections.Generic;
using Services;

namespace Misalio
{
    public class TrackerComponent
    {
        private readonly IAnalyticsService _analytics;

        public TrackerComponent(IAnalyticsService analytics)
        {
            _analytics = analytics;
        }
        
        internal void NoTrackButton2(string actionName)
        {
        }
        internal void NoTrackButton(string actionName)
        {
        }
        
        internal void NoTrackReview2(string actionName)
        {
        }
        
        public void TrackEvent(string eventName)
        {
            _analytics.LogEvent(eventName, null);
        }

        public void TrackEvent<TValue1>(string eventName, string key1, TValue1 value1)
        {
            // Each value is turned into text with ToString, so a null value throws instead of
            // logging an event.
            _analytics.LogEvent(eventName, new Dictionary<string, string>() { {key1, value1.ToString() }});
        }

        internal void TrackEvent<TValue1, TValue2>(string eventName, string key1, TValue1 value1, string key2, TValue2 value2)
        {
            // Both keys go into one dictionary, so passing the same key twice throws
            // ArgumentException before anything is logged.
            _analytics.LogEvent(eventName, new Dictionary<string, string>() { { key1, value1.ToString() }, { key2, value2.ToString() } });
        }
    }

}
