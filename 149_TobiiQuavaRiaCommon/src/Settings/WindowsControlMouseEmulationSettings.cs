using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Windows control by mouse emulation: magnifier, cursor and click behaviour.
    /// </summary>
    [DataContract(Namespace = "")]
    public class WindowsControlMouseEmulationSettings : SettingsBase
    {
        [DataMember] public bool MagnifierEnabled { get; set; }
        [DataMember] public double Slowness { get; set; }
        [DataMember] public double MagnifierSize { get; set; }
        [DataMember] public double ZoomFactor { get; set; }
        [DataMember] public bool AutoSwitchToLeftClickAfterRightClick { get; set; }
        [DataMember] public bool UseCustomCursors { get; set; }
        [DataMember] public bool HideMenu { get; set; }
        [DataMember] public Int32 MouseClickDelayMouseUp { get; set; }
    }
}
