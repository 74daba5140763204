/*
 * Forwards each batch of detections from a detector to the delegate given at construction; Release
 * does nothing.
 */
using Android.Gms.Vision;
using System;

namespace CameraView.Droid
{
  public class DetectorProcessorAdapter : Java.Lang.Object, Detector.IProcessor
  {
    private readonly Action<Detector.Detections> _onReceiveDetections;

    public DetectorProcessorAdapter(Action<Detector.Detections> onReceiveDetections)
    {
      _onReceiveDetections = onReceiveDetections;
    }

    public void ReceiveDetections(Detector.Detections detections)
    {
      _onReceiveDetections(detections);
    }

    public void Release()
    {
    }
  }
}
