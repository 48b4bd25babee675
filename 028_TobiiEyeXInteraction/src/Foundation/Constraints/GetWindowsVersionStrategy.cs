using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	/// <summary>
	/// When an emulated version is set, it is compared by enum order in both directions. Otherwise
	/// the environment helper decides.
	/// </summary>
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
            if (_settings.Emulation.Environment.WindowsVersion.HasValue)
            {
                // This relies on WindowsVersionEnum values increasing with newer releases.
                return _settings.Emulation.Environment.WindowsVersion.Value >= windowsVersion;
            }

            return _environmentHelper.IsWindowsVersionOrHigher(windowsVersion);
        }

        public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion)
        {
            if (_settings.Emulation.Environment.WindowsVersion.HasValue)
            {
                return _settings.Emulation.Environment.WindowsVersion.Value <= windowsVersion;
            }

            return _environmentHelper.IsWindowsVersionOrLower(windowsVersion);
        }
    }
}
