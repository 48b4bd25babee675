/*
 * Immutable gaze sample: a point X/Y plus two timestamps, set once by the constructor.
 */
namespace Tobii.Interaction
{
	public sealed class GazePointData
	{
		public GazePointData(double x, double y, double timestamp, double engineTimestamp)
		{
			X = x;
			Y = y;
			Timestamp = timestamp;
			EngineTimestamp = engineTimestamp;
		}

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Timestamp { get; private set; }
		public double EngineTimestamp { get; private set; }
	}
}
