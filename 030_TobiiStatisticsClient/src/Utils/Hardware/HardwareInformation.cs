/*
 * Wraps the Win32 hardware detector so that a failure to build it gives a fixed marker answer
 * instead of an exception.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils.Hardware.Win32;

namespace Tobii.Statistics.Client.Utils.Hardware
{
    public class HardwareInformation : IHardwareInformation
    {
        private readonly IHardwareInformation _hardwareInformation;

        public HardwareInformation(ILogger logger)
        {
            try
            {
                _hardwareInformation = new HardwareInformationWin32(logger);
            }
            catch (Exception e)
            {
                logger.Warning("Unable to create hardware information. " + e.Message);
            }
        }

        public string Detect(HardwareInformationKey key)
        {
            // Construction failed and was logged, so every key gets the same marker string.
            if (_hardwareInformation == null)
                return "ENOHWINFO";

            return _hardwareInformation.Detect(key);
        }
    }
}
