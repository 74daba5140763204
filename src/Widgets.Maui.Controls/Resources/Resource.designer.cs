#nullable disable
#pragma warning disable 1591

namespace Widgets.Maui.Controls
{
    // Required to ensure the inheriting Resource is not obfuscated
    [global::System.Runtime.CompilerServices.KeepName]
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
    {
    }
}
#pragma warning restore 1591
