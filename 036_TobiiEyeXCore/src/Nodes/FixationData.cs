/*
 * Immutable fixation sample holding its timestamp, fixation event type and gaze point. All three
 * are set once in the constructor, and FixationDataDirector reads them to build the behaviors it
 * sends.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.Tech.NETCommon.Timing;
    using Tobii.Interaction.Framework;

    internal class FixationData : ITimestampedData
    {
        public FixationData(double timestamp, FixationDataEventType eventType, Vector2 gazePoint)
        {
            this.Timestamp = timestamp;
            this.EventType = eventType;
            this.GazePoint = gazePoint;
        }

        public double Timestamp
        {
            get;
            private set;
        }

        public FixationDataEventType EventType
        {
            get;
            private set;
        }

        public Vector2 GazePoint
        {
            get;
            private set;
        }
    }
}
