/*
 * Settings for a gaze trace. It has an on/off switch, five float tuning values and two int tick
 * durations. The units and ranges are left to the implementation.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.GazeTrace
{
    public interface IGazeTrace
    {
        bool IsEnabled { get; set; }
        float Decay { get; set; }
        float Strength { get; set; }
        float Trail { get; set; }
        float Size { get; set; }
        float Filter { get; set; }
        int ActiveTickDuration { get; set; }
        int PassiveTickDuration { get; set; }
    }
}
