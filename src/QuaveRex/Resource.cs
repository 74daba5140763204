/*
 * Exposes the generated Android resource constants as Resource in this namespace.
 */
namespace QuaveRex
{
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant { }
}
