using System.Windows;

namespace Tobii.EyeX.Branding.Controls.VisualStateManagers
{
    /// <summary>
    /// A control's visual state manager that names the states <see cref="ThemesExtensions.ControlState"/>
    /// switches between while gaze is over the control or not.
    /// </summary>
    public class GazeEnabledVisualStateManager : VisualStateManager
    {
        public string GazeOverStateName { get; set; } = "GazeOver";

        public string NotGazeOverStateName { get; set; } = "NotGazeOver";
    }
}
