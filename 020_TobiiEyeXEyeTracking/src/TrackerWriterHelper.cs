/*
 * Decides whether display identity and display area should be written to the tracker. Both public
 * checks delegate to one shared rule, so they always agree.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.EyeTracking
{
    internal static class TrackerWriterHelper
    {
        /// <summary>
        /// Returns true only for a screen internal to the machine combined with one of three
        /// integration types. An external screen, or any other integration type, gives false.
        /// </summary>
        private static bool ShouldWriteToTracker(ScreenInformation screenInformation, EyeTrackerIntegrationType eyeTrackerIntegrationType)
        {
            return screenInformation.IsMachineInternal && (eyeTrackerIntegrationType == EyeTrackerIntegrationType.ScreenSharedTracker
                || eyeTrackerIntegrationType == EyeTrackerIntegrationType.DirectlyConnectedTracker
                || eyeTrackerIntegrationType == EyeTrackerIntegrationType.DirectlyConnectedTrackerWithCustomDevice);
        }

        public static bool ShouldWriteDisplayId(ScreenInformation screenInformation, EyeTrackerIntegrationType eyeTrackerIntegrationType)
        {
            return ShouldWriteToTracker(screenInformation, eyeTrackerIntegrationType);
        }

        public static bool ShouldWriteDisplayArea(ScreenInformation screenInformation, EyeTrackerIntegrationType eyeTrackerIntegrationType)
        {
            return ShouldWriteToTracker(screenInformation, eyeTrackerIntegrationType);
        }
    }
}
