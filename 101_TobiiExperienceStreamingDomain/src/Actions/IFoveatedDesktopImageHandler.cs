/*
 * Contract for a gaze-driven desktop image handler: initialize it, set bounds, start and stop it,
 * feed GazeData, and adjust the lens scale range, shift threshold and mouse-position use.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Actions
{ 
    public interface IFoveatedDesktopImageHandler
    {
        void Initialize();
        void SetBounds(Rectangle bounds);
        void Start();
        void Stop();
        void UpdateGaze(GazeData gazeData);
        void UpdateSettings((float min, float max) lensScale, float lensShiftThreshold, bool useMousePosition);
    }
}
