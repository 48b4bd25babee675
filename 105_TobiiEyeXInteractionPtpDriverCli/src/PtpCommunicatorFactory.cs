/*
 * Creates driver sessions from a device path obtained through the name service. The path found by
 * VerifyCanCreate is cached and reused by Create, which looks it up itself only when nothing is
 * cached.
 */
using Tobii.EyeX.Interaction.PtpDriverClient.Exceptions;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public class PtpCommunicatorFactory : IPtpCommunicatorFactory
    {
        private readonly IPtpDeviceNameService _deviceNameService;
        /// <summary>
        /// Written by either method through the out argument; Create reuses it while non-empty, and
        /// a failed lookup in VerifyCanCreate resets it to null.
        /// </summary>
        private string _deviceName;

        public PtpCommunicatorFactory(IPtpDeviceNameService deviceNameService)
        {
            _deviceNameService = deviceNameService;
        }

        public CreateStatus VerifyCanCreate()
        {
            if (!_deviceNameService.TryGetDeviceName(out _deviceName))
            {
                return CreateStatus.DriverNotAvailable;
            }

            return CreateStatus.Ready;
        }

        public IPtpCommunicator Create()
        {
            if (string.IsNullOrEmpty(_deviceName) && !_deviceNameService.TryGetDeviceName(out _deviceName))
            {
                throw new PtpDriverNotAvailableException(_deviceNameService.LastError);
            }

            return PtpCommunicator.Create(_deviceName);
        }
    }
}
