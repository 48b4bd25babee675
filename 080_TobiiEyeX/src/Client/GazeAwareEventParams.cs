/*
 * Carries one int-valued gaze flag for a gaze-aware event.
 */
namespace Tobii.EyeX.Client
{
    public struct GazeAwareEventParams
    {
        public int HasGaze;
    }
}
