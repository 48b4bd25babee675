namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Contains keys used in the shared engine statistics.
    /// </summary>
    public class EngineStatisticsKeys
    {
        /// <summary>
        /// Key for eyetracking.enabled
        /// </summary>
        public const string EyetrackingEnabled = "eyetracking.enabled";

        /// <summary>
        /// Key for eyetracking.disabled
        /// </summary>
        public const string EyetrackingDisabled = "eyetracking.disabled";

        /// <summary>
        /// Key for eyetracker.usb.found
        /// </summary>
        public const string EyetrackerUsbFound = "eyetracker.usb.found";

        /// <summary>
        /// Key for eyetracker.usb.removed
        /// </summary>
        public const string EyetrackerUsbRemoved = "eyetracker.usb.removed";

        /// <summary>
        /// Key for eyetracking.deviceinfo
        /// </summary>
        public const string EyetrackingDeviceinfo = "eyetracking.deviceinfo";

        /// <summary>
        /// Key for eyedata.gazepoints
        /// </summary>
        public const string EyeDataGazePoints = "eyedata.gazepoints";

        /// <summary>
        /// Key for eyedata.eyepositions
        /// </summary>
        public const string EyeDataEyePositions = "eyedata.eyepositions";

        /// <summary>
        /// Key for eyetracking.displaysize
        /// </summary>
        public const string EyetrackingDisplaySize = "eyetracking.displaysize";

        /// <summary>
        /// Key for eyetracking.screenbounds
        /// </summary>
        public const string EyetrackingScreenBounds = "eyetracking.screenbounds";
    }
}
