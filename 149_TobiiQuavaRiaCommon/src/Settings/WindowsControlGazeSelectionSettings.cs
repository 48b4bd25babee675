using System;
using System.Runtime.Serialization;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Windows control by gaze selection: taskbar, zoom, keyboard and shortcut behaviour.
    /// </summary>
    [DataContract(Namespace = "")]
    public class WindowsControlGazeSelectionSettings : SettingsBase
    {
        [DataMember] public int TaskbarWidth { get; set; }
        [DataMember] public GazeSelectionActivationMethod ActivationMethod { get; set; }
        [DataMember] public bool BypassZoom { get; set; }
        [DataMember] public bool KeyboardSwitchTriggerEnabled { get; set; }
        [DataMember] public string KeyboardSwitchTriggerKey { get; set; }
        [DataMember] public bool EnableCalibrationKeyboardShortcut { get; set; }
        [DataMember] public bool EnableDockSideSwitchingShortcut { get; set; }
        [DataMember] public bool EnableVisibilityShortcut { get; set; }
        [DataMember] public double StandardScalingVelocity { get; set; }
        [DataMember] public double HighPrecisionScalingVelocity { get; set; }
        [DataMember] public int SwitchToZoomOnLowestPrecisionTimeoutInMilliseconds { get; set; }
        [DataMember] public int StandardZoomDurationInMilliseconds { get; set; }
        [DataMember] public int HighPrecisionZoomDurationInMilliseconds { get; set; }
        [DataMember] public int KeyboardFirstActivationTimeout { get; set; }
        [DataMember] public int KeyboardSecondActivationTimeout { get; set; }
        [DataMember] public bool KeyboardSound { get; set; }
        [DataMember] public string KeyboardLanguageFilePath { get; set; }
        [DataMember] public GazeSelectionTaskbarDockSide TaskbarDockSide { get; set; }
        [DataMember] public bool RevertToDefaultTaskForSwitch { get; set; }
        [DataMember] public bool UseWordPrediction { get; set; }
        [DataMember] public GazeSelectionKeyboardSize KeyboardSize { get; set; }
        [DataMember] public GazeSelectionKeyboardDockSide KeyboardDockside { get; set; }
        [DataMember] public Int32 GlobalMouseClickDelayMouseUp { get; set; }
    }
}
