/*
 * Lists which eyes to track; Both is an alias with the same value as TrackBothEyes.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.TrackedEyes
{

    public enum TrackedEyes
    {
        TrackBothEyes,
        TrackOnlyLeftEye,
        TrackOnlyRightEye,
        Both = TrackBothEyes
    }
}
