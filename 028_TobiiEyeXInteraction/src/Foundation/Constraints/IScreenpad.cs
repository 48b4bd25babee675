/*
 * Exposes whether a screenpad monitor is active, its instance id, a change event and
 * simulated-dimming settings.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public interface IScreenpad
    {
        event EventHandler ScreenpadConfigChanged;
        string GetMonitorInstanceId();
        bool SupportsSimulatedDimming { get; }
        float SimulatedDimmingMaximumOpacity { get; }
        bool IsActive();
    }
}
