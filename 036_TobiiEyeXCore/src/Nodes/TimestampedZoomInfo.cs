/*
 * Zoom event data: the interactor, gaze point and timestamp of the zoom, plus its direction.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    class TimestampedZoomInfo : ITimestampedData
    {
        public IInteractor Interactor { get; private set; }

        public double Timestamp { get; private set; }

        /// <summary>
        /// Unlike the other properties, the direction has a public setter and can be changed after
        /// construction.
        /// </summary>
        public ZoomDirection ZoomDirection { get; set; }

        public Vector2 GazePoint { get; private set; }

        public TimestampedZoomInfo(IInteractor interactor, Vector2 gazePoint, double timestamp, ZoomDirection direction)
        {
            Interactor = interactor;
            GazePoint = gazePoint;
            Timestamp = timestamp;
            ZoomDirection = direction;
        }
    }
}
