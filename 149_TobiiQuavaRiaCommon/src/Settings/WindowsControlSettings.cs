using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// A user's Windows control settings, as the server facade hands them to its plug-ins.
    /// </summary>
    [DataContract(Namespace = "")]
    public class WindowsControlSettings : SettingsBase
    {
    }
}
