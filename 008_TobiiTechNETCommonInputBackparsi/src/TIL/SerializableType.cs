using System;
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL
{
    /// <summary>
    /// A type that serializes as its assembly-qualified name; the type is looked up again on first
    /// use after deserialization.
    /// </summary>
    [DataContract(Namespace = "Tobii", Name = "SerializableType")]
    public class SerializableType
    {
        private Type _type;

        public SerializableType(Type type)
        {
            _type = type;
            TypeName = type.AssemblyQualifiedName;
        }

        [DataMember(Name = "TypeName")]
        public string TypeName { get; private set; }

        public Type TypeInternal => _type ?? (_type = Type.GetType(TypeName, true));

        public static explicit operator SerializableType(Type type)
        {
            return new SerializableType(type);
        }

        public static explicit operator Type(SerializableType serializableType)
        {
            return serializableType.TypeInternal;
        }
    }
}
