/*
 * Replaces the built-in detectors; called on a worker thread for each analysed frame.
 */
namespace CameraView.Droid
{
  public interface IExternalDetector
  {
    DetectorViewResult Detect(byte[] data, int width, int height, Android.Graphics.ImageFormatType format, CameraScannerViewMode mode);
  }
}
