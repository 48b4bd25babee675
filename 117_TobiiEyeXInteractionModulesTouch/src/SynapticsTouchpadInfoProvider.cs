/*
 * Supplies the installed Synaptics touchpad driver version, which is read lazily on first access
 * and cached in a field. An emulation setting, when non-null, takes precedence over the driver
 * query. Otherwise the SYNCTRLLib control is initialized and activated, asked for its
 * driver-version property, and deactivated. Any exception during this yields null.
 */
using System;
using SYNCTRLLib;
using Tobii.EyeX.Interaction.Core.Settings;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class SynapticsTouchpadInfoProvider
    {
        private readonly IExtendedSettings _settings;
        private Version _touchpadDriverVersion;

        public SynapticsTouchpadInfoProvider(IExtendedSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// A null result is not cached, because ?? retries on every access, so a failed or missing
        /// driver is queried again each time the property is read.
        /// </summary>
        public Version TouchpadDriverVersion => _touchpadDriverVersion ?? (_touchpadDriverVersion = GetDriverVersion());

        /// <summary>
        /// Lazy load the Version from Synaptics MouseWorksTM USB suite only when required, e.g. when the constraint is requested
        /// </summary>
        private Version GetDriverVersion()
        {
            try
            {
                if (_settings.Emulation.Environment.SynapticsTouchpadDriverVersion != null)
                {
                    return _settings.Emulation.Environment.SynapticsTouchpadDriverVersion;
                }

                var synapticsControl = new SynAPICtrl();
                synapticsControl.Initialize();
                synapticsControl.Activate();
                var driverVersion = synapticsControl.GetLongProperty(SynAPIProperty.SP_DriverVersion);
                var synapticsTouchpadVersion = ConvertLongToVersion(driverVersion);
                synapticsControl.Deactivate();

                return synapticsTouchpadVersion;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes bits 24-31, 16-23 and 8-15 as major, minor and build and drops the lowest byte, so
        /// 0x01020304 gives 1.2.3. Zero means no version and returns null.
        /// </summary>
        private Version ConvertLongToVersion(long driverVersion)
        {
            if (driverVersion == 0)
            {
                return null;
            }

            var major = (int)((driverVersion >> 24) & 0xFF);
            var minor = (int)((driverVersion >> 16) & 0xFF);
            var subMinor = (int)((driverVersion >> 8) & 0xFF);

            return new Version(major, minor, subMinor);
        }
    }
}
