/*
 * Gives every item a fresh DetectionTracker, ignoring the item itself.
 */
using Android.Gms.Vision;

namespace CameraView.Droid
{
  internal class DetectionTrackerFactory : Java.Lang.Object, MultiProcessor.IFactory
  {
    public Tracker Create(Java.Lang.Object item)
    {
      return new DetectionTracker();
    }
  }
}
