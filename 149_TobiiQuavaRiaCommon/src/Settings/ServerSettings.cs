using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// The settings of the server itself. A new instance holds the defaults.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ServerSettings : SettingsBase
    {
        [DataMember]
        public bool GatherStatisticsEnabled { get; set; }
    }
}
