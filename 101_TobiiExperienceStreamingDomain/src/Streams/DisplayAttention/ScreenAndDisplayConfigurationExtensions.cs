/*
 * Derives display attention from a screen point instead of head pose. It finds the screen holding
 * the tracked monitor and the screen containing the point, then compares the X of their
 * device-bounds centres to choose Right, Left or Center. A null or invalid tracked id, an
 * unmatched monitor, or a point on no screen yields the timestamp-only DisplayAttentionData.
 */
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public static class ScreenAndDisplayConfigurationExtensions
    {
        public static DisplayAttentionData GetDisplayAttentionDataFromPoint(
            this IScreenAndDisplayConfiguration currentConfiguration,
            MonotonicTimestamp timestamp,
            Vector2 screenPoint,
            DisplayId trackedDisplayId)
        {
            if (trackedDisplayId == null || !trackedDisplayId.IsValid)
            {
                return new DisplayAttentionData(timestamp);
            }

            // The tracked screen is the first one with a display device whose DeviceInstanceId
            // equals the id's MonitorInstanceId.
            var trackedScreenInfo = currentConfiguration.Screens.FirstOrDefault(s =>
                s.DisplayDevices.Any(d => d.DeviceInstanceId.Equals(trackedDisplayId.MonitorInstanceId)));
            var pointScreenIndex =
                currentConfiguration.TryGetScreenIndexFromPoint(screenPoint);

            // A negative index means the point lies on no enumerated screen.
            if (trackedScreenInfo == default || pointScreenIndex < 0)
            {
                return new DisplayAttentionData(timestamp);
            }

            var pointScreenInfo = currentConfiguration.Screens[pointScreenIndex];
            var trackedScreenPhysicalCenter = trackedScreenInfo.DeviceBounds.Center;
            var pointScreenPhysicalCenter = pointScreenInfo.DeviceBounds.Center;
            var direction = HeadDirection.Invalid;

            // Only X is compared: a tracked centre at 960 and a point-screen centre at 2880 give
            // Right, and the same screen, or one stacked directly above, gives Center.
            if (pointScreenPhysicalCenter.X > trackedScreenPhysicalCenter.X)
            {
                direction = HeadDirection.Right;
            }
            else if (pointScreenPhysicalCenter.X < trackedScreenPhysicalCenter.X)
            {
                direction = HeadDirection.Left;
            }
            else
            {
                direction = HeadDirection.Center;
            }

            return new DisplayAttentionData(direction, pointScreenInfo, trackedScreenInfo, timestamp);
        }
    }
}
