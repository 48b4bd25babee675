using System;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    /// <summary>
    /// A secondary screen panel whose monitor, dimming support and active state can be queried.
    /// </summary>
    public interface IScreenpad
    {
        // Implementations can define their own specific event args and then downcast the sender
        event EventHandler ScreenpadConfigChanged;

        string GetMonitorInstanceId();

        bool SupportsSimulatedDimming { get; }

        /// <summary>
        /// Range [0, 1]
        /// </summary>
        float SimulatedDimmingMaximumOpacity { get; }

        bool IsActive();
    }
}
