namespace CameraView.DroidLib {
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {
    }
}
