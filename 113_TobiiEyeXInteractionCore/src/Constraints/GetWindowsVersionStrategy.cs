/*
 * Answers Windows version comparisons from the emulated version in settings when one is set.
 * Otherwise it defers to the environment helper. The setting is re-read on every call.
 */
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class GetWindowsVersionStrategy : IGetWindowsVersionStrategy
    {
        private readonly IExtendedSettings _settings;
        private readonly IEnvironmentHelper _environmentHelper;

        public GetWindowsVersionStrategy(IExtendedSettings settings, IEnvironmentHelper environmentHelper)
        {
            _settings = settings;
            _environmentHelper = environmentHelper;
        }

        public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion)
        {
            // An emulated version is compared by WindowsVersionEnum's numeric order; e.g. an
            // emulated value equal to the argument gives true for both OrHigher and OrLower.
            return (_settings.Emulation.Environment.WindowsVersion == null ?
                _environmentHelper.IsWindowsVersionOrHigher(windowsVersion) :
                _settings.Emulation.Environment.WindowsVersion >= windowsVersion);
        }

        public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion)
        {
            return (_settings.Emulation.Environment.WindowsVersion == null ?
                _environmentHelper.IsWindowsVersionOrLower(windowsVersion) :
                _settings.Emulation.Environment.WindowsVersion <= windowsVersion);
        }
    }
}
