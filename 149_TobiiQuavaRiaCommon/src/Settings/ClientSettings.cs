using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// The settings the server keeps for each registered client.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ClientSettings : SettingsBase
    {
        public ClientSettings()
        {
            GlobalLogLevel = (int)LogLevel.Info;
        }

        [DataMember]
        public bool PubliclyVisible { get; set; }

        [DataMember]
        public bool SupportsWindowsControl { get; set; }

        [DataMember]
        public int GlobalLogLevel { get; set; }
    }
}
