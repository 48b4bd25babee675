/*
 * Configures gaze-aware behavior with a mode and a delay time value.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct GazeAwareParams
    {
        public GazeAwareMode GazeAwareMode;
        public double DelayTime;
    }
}
