using System;
using System.Runtime.InteropServices;
using SYNCTRLLib;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchpadInfoProvider
    {
        /// <summary>
        /// Drivers older than 19.0.12 report as existing but unsupported.
        /// </summary>
        private readonly Version _minimumSupportedVersion = new Version(19, 0, 12);

        private Version _touchpadDriverVersion;
        public Version TouchpadDriverVersion
        {
            // Cached after the first query that finds a driver; a null result is not cached, so
            // the COM object is queried again on the next access.
            get { return _touchpadDriverVersion ?? (_touchpadDriverVersion = GetDriverVersion()); }
        }

        public bool IsDriverSupported
        {
            get
            {
                var driverVersion = TouchpadDriverVersion;
                return driverVersion != null && driverVersion >= _minimumSupportedVersion;
            }
        }

        public bool IsDriverExisting
        {
            get { return TouchpadDriverVersion != null; }
        }

        private Version GetDriverVersion()
        {
            SynAPICtrl synAPICtrl = null;
            try
            {
                // Any failure here (COM class not registered, no device) falls to the catch and
                // yields null, which means "no driver".
                synAPICtrl = new SynAPICtrl();
                synAPICtrl.Initialize();
                synAPICtrl.Activate();
                var driverVersionLong = synAPICtrl.GetLongProperty(SynAPIProperty.SP_DriverVersion);
                return ConvertLongToVersion(driverVersionLong);
            }
            catch
            {
                return null;
            }
            finally
            {
                // Deactivate only runs when creation succeeded, so a failed CreateInstance does
                // not throw a second time from here.
                if (synAPICtrl != null)
                {
                    synAPICtrl.Deactivate();
                }
            }
        }

        private Version ConvertLongToVersion(long driverVersion)
        {
            // Zero is treated as "no driver version reported" rather than as version 0.0.0.
            if (driverVersion == 0)
            {
                return null;
            }

            // The driver version is packed into the upper bytes of the value (most significant first):
            // byte1.byte2.byte3 - the least significant byte is not part of the version.
            var byte1 = (int)((driverVersion >> 24) & 0xFF);
            // Example: 0x13000C00 gives 0x13, 0x00, 0x0C, that is 19.0.12.
            var byte2 = (int)((driverVersion >> 16) & 0xFF);
            var byte3 = (int)((driverVersion >> 8) & 0xFF);
            return new Version(byte1, byte2, byte3);
        }
    }
}
