/*
 * Immutable pair of a timestamp and integer X, Y coordinates, fixed at construction.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
	public class TimestampedPoint
	{
		public TimestampedPoint(long timestamp, int x, int y)
		{
			this.Timestamp = timestamp;
			this.X = x;
			this.Y = y;
		}

		public long Timestamp { get; private set; }

		public int X { get; private set; }

		public int Y { get; private set; }
	}
}
