using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// An installed .NET Framework version.
    /// </summary>
    [DataContract]
    public class DotNetVersionInfo
    {
        public DotNetVersionInfo(Version version, DotNetVersionType type)
        {
            Version = version;
            Type = type;
        }

        [DataMember]
        public Version Version { get; set; }

        [DataMember]
        public DotNetVersionType Type { get; set; }

        public override string ToString()
        {
            return Version + " (" + Type + ")";
        }
    }
}
