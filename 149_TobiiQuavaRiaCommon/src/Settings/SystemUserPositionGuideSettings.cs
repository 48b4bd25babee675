using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// The user position guide window: where it is and the padding of its optimal box, in percent.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SystemUserPositionGuideSettings : SettingsBase
    {
        [DataMember] public bool IsEnabled { get; set; }
        [DataMember] public Point Location { get; set; }
        [DataMember] public bool AlwaysVisible { get; set; }
        [DataMember] public int OptimalBoxLeftPaddingPercentage { get; set; }
        [DataMember] public int OptimalBoxRightPaddingPercentage { get; set; }
        [DataMember] public int OptimalBoxTopPaddingPercentage { get; set; }
        [DataMember] public int OptimalBoxBottomPaddingPercentage { get; set; }
    }
}
