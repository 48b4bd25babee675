using Briteza.EyeTracking.Core.EyeTracker.DeviceInformation;

namespace Briteza.EyeTracking.Core.Utils.Extensions
{
    public static class DeviceInformationExtensions
    {
        /// <summary>The information as a stream-engine tracker's, or null when it is another tracker's or none.</summary>
        public static ITobiiEyeTrackerDeviceInformation AsTobiiEyeTrackerDeviceInformation(this IEyeTrackerDeviceInformation deviceInformation)
            => deviceInformation as ITobiiEyeTrackerDeviceInformation;
    }
}
