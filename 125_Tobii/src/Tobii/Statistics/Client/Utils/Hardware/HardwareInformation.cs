/*
 * Wraps the Win32 detector so that creating this object never fails: if the detector's
 * construction throws, a warning is logged and every Detect call returns the marker "ENOHWINFO".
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
            catch(Exception e)
            {
                // Only the message is logged here, not the stack trace.
                logger.Warning("Unable to create hardware information. " + e.Message);
            }
        }

        public string Detect(HardwareInformationKey key)
        {
            if(_hardwareInformation == null) {
                return "ENOHWINFO";
            }
            return _hardwareInformation.Detect(key);
        }
    }
}
