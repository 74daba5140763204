namespace AKJson
{
    /// <summary>
    /// Which members of a type marked with SerializableAttribute go on the wire.
    /// </summary>
    public enum SerializableModes
    {
        AllFields,
        AllProperties,
    }
}

namespace Misalio
{
    /// <summary>Marks a type of the service's wire format and which of its members go on the wire.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class SerializableAttribute : Attribute
    {
        public SerializableAttribute(AKJson.SerializableModes modes)
        {
        }
    }
}
