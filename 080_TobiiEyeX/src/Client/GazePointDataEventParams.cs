/*
 * One gaze-point sample: the data mode used, a timestamp, and X and Y coordinates.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct GazePointDataEventParams
    {
        public GazePointDataMode GazePointDataMode;
        public double Timestamp;
        public double X;
        public double Y;
    }
}
