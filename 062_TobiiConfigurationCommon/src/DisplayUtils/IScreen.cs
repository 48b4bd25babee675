/*
 * A single monitor as the display utilities see it: its bounds, native aspect ratio, instance id
 * and index.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public interface IScreen
    {
        #region Position properties

        Rectangle Bounds { get; }

        AspectRatio NativeAspectRatio { get; }

        string MonitorInstanceId { get; }

        int MonitorIndex { get; }

        #endregion
    }
}
