/*
 * Immutable result of a gaze plot enumeration: pixel position, display number counted from 1 at
 * the range start, and length cut off at the frame time.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    public class GazePlotFixation
    {
        public GazePlotFixation(int number, long length, int x, int y)
        {
            this.Number = number;
            this.Length = length;
            this.X = x;
            this.Y = y;
        }

        public long Length { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int Number { get; private set; }
    }
}
