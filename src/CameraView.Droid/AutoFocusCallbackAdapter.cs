/*
 * Turns the camera's one-shot auto-focus callback into an awaitable task whose result is the
 * success flag. TrySetResult ignores any later calls.
 */
using System.Threading.Tasks;
using Android.Hardware;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;

namespace CameraView.Droid
{
  internal class AutoFocusCallbackAdapter : Java.Lang.Object, Camera.IAutoFocusCallback
  {
    private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

    public Task<bool> Completed => _tcs.Task;

    public void OnAutoFocus(bool success, Camera camera)
    {
      _tcs.TrySetResult(success);
    }
  }
}
