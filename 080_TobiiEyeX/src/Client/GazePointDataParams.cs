/*
 * Configures gaze-point data by selecting a single GazePointDataMode.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct GazePointDataParams
    {
        public GazePointDataMode GazePointDataMode;
    }
}
