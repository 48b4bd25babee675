using System.Runtime.Serialization;
using System.Windows.Controls;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Where the system control window docks and how long it waits before popping up.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SystemMenuSettings : SettingsBase
    {
        [DataMember] public Dock? SystemControlWindowDockSide { get; set; }
        [DataMember] public int SystemControlWindowPopupDelayMs { get; set; }
    }
}
