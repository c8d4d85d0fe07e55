/*
 * Marks members for JsonObjectSerializer: IgnoreAttribute excludes public fields and properties,
 * and SerializeAttribute includes private fields and can supply a custom serializer instance.
 */
using System;
namespace BelteMex.Network
{
    public class IgnoreAttribute : System.Attribute
    {

    }
    public class SerializeAttribute : System.Attribute
    {
        public SerializeAttribute()
        {

        }
        public SerializeAttribute(Type customSerializerType)
        {
            CustomSerializer = Activator.CreateInstance(customSerializerType) as ICustomSerializer;
        }
        public ICustomSerializer CustomSerializer { get; private set; }
    }
}
