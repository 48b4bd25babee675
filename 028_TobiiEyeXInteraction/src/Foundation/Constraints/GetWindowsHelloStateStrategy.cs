/*
 * Returns the Windows Hello state. It uses the emulated value from settings when one is present
 * and otherwise asks WindowsHelloInfo for the real state.
 */
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class GetWindowsHelloStateStrategy : IGetWindowsHelloStateStrategy
    {
        private readonly IExtendedSettings _settings;

        public GetWindowsHelloStateStrategy(IExtendedSettings settings)
        {
            _settings = settings;
        }

        public WindowsHelloState CheckWindowsHelloState()
        {
            if (_settings.Emulation.Environment.WindowsHelloState.HasValue)
            {
                return _settings.Emulation.Environment.WindowsHelloState.Value;
            }

            // Nothing is cached, so each call without emulation repeats the live check.
            return WindowsHelloInfo.CheckWindowsHelloState();
        }
    }
}
