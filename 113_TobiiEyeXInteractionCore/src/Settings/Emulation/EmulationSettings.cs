/*
 * Groups the display, device, license and environment emulation sections under one object. Each
 * section is built on the same settings root that is passed to the constructor.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings.Emulation
{
    public class EmulationSettings : SettingsBase
    {
        public EmulationSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            DisplayConfig = new DisplayConfigEmulation(settingsRoot);
            Device = new DeviceEmulationSettings(settingsRoot);
            Licenses = new LicenseEmulation(settingsRoot);
            Environment = new EnvironmentEmulationSettings(settingsRoot);
        }
        /// <summary>
        /// This constructor creates no sections, so all four properties stay null.
        /// </summary>
        public EmulationSettings() : base(null) { }

        /// <summary>
        /// The private setters mean only the constructor assigns the sections.
        /// </summary>
        public virtual DisplayConfigEmulation DisplayConfig { get; private set; }

        public virtual DeviceEmulationSettings Device { get; private set; }

        public virtual LicenseEmulation Licenses { get; private set; }
        public virtual EnvironmentEmulationSettings Environment { get; private set; }
    }
}
