/*
 * Carries one combined-gaze sample: the combined eye gaze data, the detected and tracked eye
 * configurations and a timestamp, all assigned once in the constructor and only readable from
 * outside.
 */
using Tobii.Experience.Streaming.Domain;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze
{
    public class CombinedAdvancedGazeData
    {
        public AdvancedGaze.EyeGazeConfiguration DetectedEyes { get; private set; }
        public AdvancedGaze.EyeGazeConfiguration TrackedEyes { get; private set; }
        public AdvancedGaze.EyeGazeData Combined { get; private set; }
        public Timestamp Timestamp { get; private set; }

        /// <summary>
        /// Arguments come combined data first, then detected, then tracked eyes, which differs from
        /// the property order.
        /// </summary>
        public CombinedAdvancedGazeData(
            AdvancedGaze.EyeGazeData combined,
            AdvancedGaze.EyeGazeConfiguration detectedEyes, 
            AdvancedGaze.EyeGazeConfiguration trackedEyes,
            Timestamp timestamp)
        {
            DetectedEyes = detectedEyes;
            TrackedEyes = trackedEyes;
            Combined = combined;
            Timestamp = timestamp;
        }
    }
}
