/*
 * Results of profile validation; ConfigurationValid is the last member, and the other members name
 * specific problems.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    public enum ConfigurationStatus
    {
        UnspecifiedError,
        InvalidMonitorConfiguration,
        TrackedMonitorNotAvailableForBuiltInTracker,
        IncompleteMonitorConfiguration,
        IncompleteUserProfile,
        NoCalibration,
        ConfigurationValid
    }
}
