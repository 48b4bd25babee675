/*
 * Fixed layout of five 32-bit integers sent to the driver to start or stop gesture detection,
 * converting millimetre inputs into integer units.
 */
namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    // Should be same layout as the struct defined for the IOCTL that start/stop the gesture detection
    public struct GestureDetectionStartStopPayload
    {
        private readonly int _filterActive;
        private readonly int _currentUserDoubleClickTimedMs;
        private readonly int _oneFingerHeldDurationThresholdMs;
        private readonly int _twoFingerDragDistanceThresholdHimetric;
        private readonly int _twoFingerDragVelocityThresholdHimetricMs;

        public GestureDetectionStartStopPayload(int currentUserDoubleClickTimedMs, int heldDurationMs, double dragDistanceThresholdMm, double dragVelocityThresholdMmPerSecond, bool active = true)
        {
            // Stored as 1 or 0; a default-constructed payload has 0 here.
            _filterActive = active ? 1 : 0;
            _currentUserDoubleClickTimedMs = currentUserDoubleClickTimedMs;
            _oneFingerHeldDurationThresholdMs = heldDurationMs;
            // Millimetres times 100, truncated: 2.5 mm becomes 250.
            _twoFingerDragDistanceThresholdHimetric = (int)(dragDistanceThresholdMm * 100.0);
            // Millimetres per second times 100, divided by 1000 for per millisecond, truncated: 30
            // mm/s gives 3, and anything below 10 mm/s gives 0.
            _twoFingerDragVelocityThresholdHimetricMs = (int)(dragVelocityThresholdMmPerSecond * 100.0 / 1000.0);
        }
    }
}
