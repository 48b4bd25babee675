/*
 * Lists how an eye tracker is mounted; Unknown is first, so it is the default value.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    public enum EyeTrackerIntegrationType
    {
        Unknown,
        Peripheral,
        InternalDisplay,
        InternalBase,
        ExternalDisplay,
        HeadMountedDisplay,
    }
}
