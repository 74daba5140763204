using System.Runtime.CompilerServices;
using _Microsoft.Android.Resource.Designer;

namespace Widgets.Camera.DroidLib {
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {
    }
}
