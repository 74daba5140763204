/*
 * Reads the current camera permission state once, then decides whether to ask for access. On the
 * Amazon platform it asks unless the state is `NotSupported`. On other platforms it asks only when
 * the state is `Unset`.
 */
using System.Reactive.Linq;
using Services;

namespace Utils;

public static class CameraPermissionServiceExtension
{
    public static void RequestPermissionIfNeed(this ICameraPermissionService service)
    {
        service.ObservePermissionState()
            .Take(1)
            .Subscribe(cameraState =>
            {
                if (Misalio.MisalioDevice.RuntimePlatform == Misalio.MisalioDevice.PlatformId.Amazon)
                {
                    if (cameraState != PermissionState.NotSupported)
                    {
                        service.RequestAccess();
                    }
                }
                else
                {
                    if (cameraState == PermissionState.Unset)
                    {
                        service.RequestAccess();
                    }
                }
            });
    }
}
