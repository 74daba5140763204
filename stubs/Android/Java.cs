// Stand-in for .NET for Android: the Java bridge types (Java.Lang, Java.Nio, Android.Runtime) and the
// resource designer base classes.
namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        /// <summary>Casts a Java object to a bound type; throws when the object is not of that type.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject? instance) where TResult : class, IJavaObject
        {
            return instance as TResult ?? throw new InvalidCastException($"{instance?.GetType().Name} is not {typeof(TResult).Name}");
        }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose() => Dispose(true);

        /// <summary>
        /// Frees nothing here; in .NET for Android disposing releases the Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        public byte[] Array { get; }

        ByteBuffer(byte[] array)
        {
            Array = array;
        }

        public static ByteBuffer Wrap(byte[] array) => new(array);
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class KeepNameAttribute : Attribute
    {
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }

    public class ResourceConstant
    {
    }
}
