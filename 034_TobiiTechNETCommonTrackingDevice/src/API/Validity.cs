/*
 * Two-state validity flag in which Invalid is zero and therefore the default.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public enum Validity
    {
        Invalid,
        Valid
    }
}
