/*
 * Contract with one parameterless call, ToggleGazePointPin, for pinning a gaze point.
 */
namespace Tobii.EyeX.Core
{
    public interface IPinnableGazePointProvider
    {
        void ToggleGazePointPin();
    }
}
