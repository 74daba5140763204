/*
 * Decides from persisted Cfg values whether a review prompt may show itself, and records the
 * user's answer. AllowReview stamps the start time. TryAutoShow then requires the user not to have
 * reviewed yet, 5 * 60 units to have passed since that stamp, and 31 * 24 * 60 * 60 units since
 * any "not now". A good or bad rating ends prompting for good.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Misalio
{
	public class ReviewFeatureController
	{
		private readonly Cfg _cfg;
		private readonly TrackerComponent _tracker;

		public ReviewFeatureController(Cfg cfg, TrackerComponent tracker)
		{
			_cfg = cfg;
			_tracker = tracker;
		}
		
		public void AllowReview()
		{
			_cfg.ReviewEnabledTimestamp = Cfg.CurentTimestamp;
		}

		public Boolean TryAutoShow()
		{
			if (_cfg.IsReviewed)
				return false;

			if (_cfg.ReviewEnabledTimestamp == 0)
				return false;

			if (Cfg.CurentTimestamp < _cfg.ReviewEnabledTimestamp + 5 * 60)
				return false;

			// A zero LastNotNowTimestamp means "not now" was never pressed, so only then is the
			// wait skipped.
			if (_cfg.LastNotNowTimestamp != 0 && Cfg.CurentTimestamp < _cfg.LastNotNowTimestamp + 31 * 24 * 60 * 60)
				return false;

			return true;
		}
		
		internal void OnGood(Int32 starCount)
		{
			_tracker.TrackEvent("RatePressed", "rate", starCount);
			_cfg.IsReviewed = true;
		}

		internal void OnBad(Int32 starCount)
		{
			_tracker.TrackEvent("RatePressed", "rate", starCount);
			_cfg.IsReviewed = true;
		}

		internal void OnNotNow()
		{
			_tracker.TrackEvent("NotNowPressed");
			_cfg.LastNotNowRunNumber = _cfg.RunNumber;
			_cfg.LastNotNowTimestamp = Cfg.CurentTimestamp;
		}
	}
}
