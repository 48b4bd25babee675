/*
 * Returns the emulated Windows Hello state when the settings hold one, otherwise queries the live
 * state through WindowsHelloInfo on every call, with no caching.
 */
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Core.Constraints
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
            return _settings.Emulation.Environment.WindowsHelloState ?? WindowsHelloInfo.CheckWindowsHelloState();
        }
    }
}
