using System;
using System.IO;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia
{
    /// <summary>
    /// Base of the settings classes of the client and of the service contracts. Clone makes a deep copy
    /// through the data contract of the concrete type, so every [DataMember] is copied and nothing else.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class SettingsBase : ICloneable
    {
        public object Clone()
        {
            var serializer = new DataContractSerializer(GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }
        }
    }
}
