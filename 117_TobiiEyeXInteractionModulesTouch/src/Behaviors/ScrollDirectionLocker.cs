/*
 * Locks a two-finger scroll onto one axis. Each Update pushes a timestamped touch delta into the
 * movement aggregator and reads back the aggregated direction. While no axis is chosen, it picks
 * the axis with the larger magnitude. After that the status can only flip to the opposite sign on
 * the same axis until Reset clears it. LockDirection zeroes the off-axis part of a velocity, and
 * HasValidDirection reports whether any axis has been picked since the last Reset.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class ScrollDirectionLocker
    {
        /// <summary>
        /// None means no axis has been chosen yet; each other value names one sign on one axis.
        /// </summary>
        private enum ScrollingStatus
        {
            None,
            Up,
            Down,
            Right,
            Left
        }

        private readonly IMovementAggregator _movementAggregator;
        private ScrollingStatus _currentScrollingStatus;
        /// <summary>
        /// Latest aggregator output; UpdateCurrentDirection reads only its Direction.
        /// </summary>
        private MovementResult _lastMovementResult;

        public ScrollDirectionLocker(IMovementAggregator movementAggregator)
        {
            _movementAggregator = movementAggregator;
        }
        /// <summary>
        /// Becomes true with the first non-None status after a Reset, and only Reset makes it false
        /// again, so a later sign reversal keeps it true.
        /// </summary>
        public bool HasValidDirection { get; private set; }

        /// <summary>
        /// None maps to Vector2.Zero, so callers see no direction until an axis is chosen.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get
            {
                switch (_currentScrollingStatus)
                {
                    case ScrollingStatus.Up:
                        return new Vector2(0, 1);
                    case ScrollingStatus.Down:
                        return new Vector2(0, -1);
                    case ScrollingStatus.Right:
                        return new Vector2(-1, 0);
                    case ScrollingStatus.Left:
                        return new Vector2(1, 0);
                    default:
                        return Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// The aggregator must hold the new sample before the direction is recomputed from its
        /// result, hence this order.
        /// </summary>
        public void Update(Vector2 delta, double timestamp)
        {
            _lastMovementResult = RunMovementAggregator(delta, timestamp);
            UpdateCurrentDirection();
        }

        /// <summary>
        /// Example: with status Up, input (3,5) returns (0,5); with None every input becomes zero,
        /// so nothing passes before an axis is chosen.
        /// </summary>
        public Vector2 LockDirection(Vector2 input)
        {
            switch (_currentScrollingStatus)
            {
                case ScrollingStatus.Down:
                case ScrollingStatus.Up:
                    input.X = 0;
                    break;
                case ScrollingStatus.Right:
                case ScrollingStatus.Left:
                    input.Y = 0;
                    break;
                case ScrollingStatus.None:
                    input.X = 0;
                    input.Y = 0;
                    break;
            }

            return input;
        }
        public void Reset()
        {
            _movementAggregator.ResetBuffer();
            HasValidDirection = false;
            _currentScrollingStatus = ScrollingStatus.None;
        }

        /// <summary>
        /// A tie in magnitude goes to the horizontal branch: direction (0.2,-0.2) has X&gt;0 and
        /// gives Left. A zero direction leaves the status None.
        /// </summary>
        private void UpdateCurrentDirection()
        {
            var direction = _lastMovementResult.Direction;
            switch (_currentScrollingStatus)
            {
                case ScrollingStatus.None:
                    // Example: (0.1,-0.4) has the larger |Y| and a negative Y, so the status
                    // becomes Up.
                    if (System.Math.Abs(direction.Y) > System.Math.Abs(direction.X))
                    {
                        if (direction.Y < 0)
                        {
                            _currentScrollingStatus = ScrollingStatus.Up;
                        }
                        else if (direction.Y > 0)
                        {
                            _currentScrollingStatus = ScrollingStatus.Down;
                        }
                    }
                    else
                    {
                        if (direction.X > 0)
                        {
                            _currentScrollingStatus = ScrollingStatus.Left;
                        }
                        else if (direction.X < 0)
                        {
                            _currentScrollingStatus = ScrollingStatus.Right;
                        }
                    }
                    if (!HasValidDirection && (_currentScrollingStatus != ScrollingStatus.None))
                    {
                        HasValidDirection = true;
                    }
                    break;
                // Once an axis is chosen, only a reversal on that axis is followed; movement on
                // the other axis is ignored until Reset.
                case ScrollingStatus.Up: if (direction.Y > 0) { _currentScrollingStatus = ScrollingStatus.Down; } break;
                case ScrollingStatus.Down: if (direction.Y < 0) { _currentScrollingStatus = ScrollingStatus.Up; } break;
                case ScrollingStatus.Right: if (direction.X > 0) { _currentScrollingStatus = ScrollingStatus.Left; } break;
                case ScrollingStatus.Left: if (direction.X < 0) { _currentScrollingStatus = ScrollingStatus.Right; } break;
            }
        }

        private MovementResult RunMovementAggregator(Vector2 delta, double timestamp)
        {
            var timestampedVector2 = new TimestampedVector2(delta, timestamp);
            _movementAggregator.AdvanceBuffer(timestampedVector2);
            // Each call passes the same fixed limits from DirectionLockerConfiguration.
            return _movementAggregator.AggregateMovementEvents(DirectionLockerConfiguration.MovementDurationLimit, DirectionLockerConfiguration.DeltaMin, DirectionLockerConfiguration.DeltaMax);
        }

        /// <summary>
        /// Fixed arguments for AggregateMovementEvents: a duration limit, a minimum delta and a
        /// maximum delta.
        /// </summary>
        private static class DirectionLockerConfiguration
        {
            public const int MovementDurationLimit = 500;

            public const double DeltaMin = 0.001;

            public const double DeltaMax = 0.2;
        }
    }
}
