/*
 * Answers at-least and at-most questions about the Windows version. When the settings hold an
 * emulated version, it is compared directly with the requested version by their underlying enum
 * values. Otherwise the requested version is mapped to the environment helper's coarser enum and
 * the helper decides. Two enum types share the name WindowsVersionEnum, so aliases keep the
 * settings type and the domain type apart.
 */
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.Experience.Streaming.Domain.Windows;
using WindowsVersionEnum = Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes.WindowsVersionEnum;
using DomainWindowsVersion = Tobii.Experience.Streaming.Domain.Windows.WindowsVersionEnum;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
            if (_settings.Emulation.Environment.WindowsVersion.HasValue)
            {
                // Compares the enums' numeric values, so the answer follows their order; an
                // emulated value equal to the requested one gives true.
                return _settings.Emulation.Environment.WindowsVersion.Value >= windowsVersion;
            }

            // The mapped value can be coarser than the question. For example, asking for Win8_1 or
            // higher on a real machine becomes a Windows8-or-higher check.
            return _environmentHelper.IsWindowsVersionOrHigher(ToDomain(windowsVersion));
        }

        public bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion)
        {
            if (_settings.Emulation.Environment.WindowsVersion.HasValue)
            {
                return _settings.Emulation.Environment.WindowsVersion.Value <= windowsVersion;
            }

            // The same coarsening applies here: asking for Windows10_v1809 or lower becomes
            // Windows10 or lower.
            return _environmentHelper.IsWindowsVersionOrLower(ToDomain(windowsVersion));
        }

        /// <summary>
        /// The environment helper knows the major releases only: 8.1 counts as 8 and the 1809
        /// update as 10; None and Latest are the open ends.
        /// </summary>
        private static DomainWindowsVersion ToDomain(WindowsVersionEnum windowsVersion)
        {
            switch (windowsVersion)
            {
                case WindowsVersionEnum.None: return DomainWindowsVersion.NoMinLimit;
                case WindowsVersionEnum.Windows7: return DomainWindowsVersion.Windows7;
                case WindowsVersionEnum.Windows8:
                case WindowsVersionEnum.Win8_1:
                case WindowsVersionEnum.Win81_R2: return DomainWindowsVersion.Windows8;
                case WindowsVersionEnum.Windows10:
                case WindowsVersionEnum.Windows10_v1809: return DomainWindowsVersion.Windows10;
                case WindowsVersionEnum.Windows11: return DomainWindowsVersion.Windows11;
                // Covers Latest and any value not listed above.
                default: return DomainWindowsVersion.NoMaxLimit;
            }
        }
    }
}
