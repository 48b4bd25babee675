using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Container for information from a pan behavior
    /// </summary>
    public class TimestampedPanInfo : ITimestampedData
    {
        public TimestampedPanInfo(
            IInteractor interactor,
            Vector2 velocity,
            Vector2 jump,
            double jumpDuration,
            double timestamp)
        {
            Interactor = interactor;
            Velocity = velocity;
            Jump = jump;
            JumpDuration = jumpDuration;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Gets the default, zero sized time stamped pan info.
        /// </summary>
        public static TimestampedPanInfo Default
        {
            get { return new TimestampedPanInfo(Tobii.EyeX.Foundation.Interactor.Default, Vector2.Zero, Vector2.Zero, 0, double.NegativeInfinity); }
        }

        /// <summary>
        /// Gets the interactor for this pan data.
        /// </summary>
        public IInteractor Interactor { get; private set; }

        /// <summary>
        /// Gets the velocity that displayed data can be changed with, in display normalized units per time unit.
        /// </summary>
        public Vector2 Velocity { get; private set; }

        /// <summary>
        /// Gets a jump distance that the data must be jumped by, in display normalized units.
        /// </summary>
        public Vector2 Jump { get; private set; }

        /// <summary>
        /// Gets the duration that the data should be jumped over, if jumping.
        /// </summary>
        public double JumpDuration { get; set; }

        /// <summary>
        /// Gets the time stamp that indicates when the data is originally captured or measured.
        /// </summary>
        public double Timestamp { get; private set; }
    }
}
