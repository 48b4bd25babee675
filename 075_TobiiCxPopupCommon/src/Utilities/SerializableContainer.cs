using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Holds one object in a serialized list; converts to and from the object it holds.
    /// </summary>
    [DataContract]
    public class SerializableContainer<T>
    {
        public SerializableContainer(T item)
        {
            Object = item;
        }

        [DataMember]
        public T Object { get; set; }

        public static implicit operator SerializableContainer<T>(T item)
        {
            return new SerializableContainer<T>(item);
        }

        public static implicit operator T(SerializableContainer<T> container)
        {
            return container.Object;
        }
    }

    /// <summary>
    /// A serializable list of objects, each in its container.
    /// </summary>
    [CollectionDataContract]
    public class StateList<T> : List<SerializableContainer<T>>
    {
    }
}
