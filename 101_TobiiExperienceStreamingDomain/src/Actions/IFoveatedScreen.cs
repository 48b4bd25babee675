/*
 * Contract for a foveated overlay that takes bounds, gaze samples and lens settings and can be
 * dismissed; its lensScale tuple is unnamed.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IFoveatedScreen
    {
        void Dismiss();
        void SetBounds(Rectangle bounds);
        void UpdateGaze(GazeData gazeData);
        void UpdateSettings((float, float) lensScale, float lensShiftThreshold, bool useMousePosition);               
    }
}
