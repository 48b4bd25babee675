using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// The property store a user profile keeps for clients: name/value pairs.
    /// </summary>
    [CollectionDataContract(Namespace = "", ItemName = "Property", KeyName = "Name", ValueName = "Value")]
    public class ClientPropertyCollection : Dictionary<string, string>
    {
        public ClientPropertyCollection()
        {
        }

        public ClientPropertyCollection(IDictionary<string, string> properties)
            : base(properties)
        {
        }
    }
}
