/*
 * Immutable record of one fixation event. It holds the mode it was produced under, whether it is a
 * Begin, End or Data event, a point X/Y and two timestamps, all fixed by the constructor.
 */
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
	public sealed class FixationData
	{
		public FixationData(FixationDataMode fixationDataMode, FixationDataEventType eventType, double x, double y, double timestamp, double engineTimestamp)
		{
			Mode = fixationDataMode;
			EventType = eventType;
			X = x;
			Y = y;
			Timestamp = timestamp;
			EngineTimestamp = engineTimestamp;
		}

		public FixationDataMode Mode { get; private set; }
		public FixationDataEventType EventType { get; private set; }
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Timestamp { get; private set; }
		public double EngineTimestamp { get; private set; }
	}
}
