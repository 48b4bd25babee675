/*
 * Settings passed to a subscription, tagged with the StreamType they belong to.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IStreamSettings
    {
        StreamType StreamType { get; }
    }
}
