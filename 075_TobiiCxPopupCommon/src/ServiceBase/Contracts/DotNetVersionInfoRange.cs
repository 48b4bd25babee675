using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// The .NET Framework versions from Minimum up to and including Maximum, of one kind.
    /// </summary>
    [DataContract]
    public class DotNetVersionInfoRange
    {
        public DotNetVersionInfoRange(Version minimum, Version maximum, DotNetVersionType type)
        {
            Minimum = minimum;
            Maximum = maximum;
            Type = type;
        }

        [DataMember]
        public Version Minimum { get; set; }

        [DataMember]
        public Version Maximum { get; set; }

        [DataMember]
        public DotNetVersionType Type { get; set; }

        public bool Contains(DotNetVersionInfo version)
        {
            return version != null
                   && (Type == DotNetVersionType.Net || Type == version.Type)
                   && version.Version >= Minimum && version.Version <= Maximum;
        }

        public override string ToString()
        {
            return Minimum + " - " + Maximum + " (" + Type + ")";
        }
    }
}
