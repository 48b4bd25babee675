/*
 * Holds the number of display paths and modes that the CCD buffer-size query reports, used to size
 * the path and mode arrays. A failing query gives zero counts instead of throwing. GetActive
 * limits the query to active paths.
 */
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Displays
{
    internal readonly struct PathModeCount
    {
        public readonly int PathCount;
        public readonly int ModeCount;

        private PathModeCount(uint pathCount, uint modeCount)
        {
            PathCount = (int)pathCount;
            ModeCount = (int)modeCount;
        }

        public static PathModeCount Get(CcdFacade ccd, CcdFacade.QUERY_DEVICE_CONFIG_FLAGS queryDeviceConfigFlags)
        {
            var result = ccd.GetDisplayConfigBufferSizes(queryDeviceConfigFlags, out var pathCount, out var modeCount);
            // Any nonzero status gives 0 paths and 0 modes.
            return result != 0 ? new PathModeCount(0, 0) : new PathModeCount(pathCount, modeCount);
        }

        public static PathModeCount GetActive(CcdFacade ccd)
        {
            const CcdFacade.QUERY_DEVICE_CONFIG_FLAGS flags = CcdFacade.QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS;
            return Get(ccd, flags);
        }
    }
}
