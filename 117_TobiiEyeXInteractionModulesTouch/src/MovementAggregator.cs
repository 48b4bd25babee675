/*
 * Keeps a time-limited history of timestamped movement deltas and summarises its recent part into
 * a MovementResult. The result holds the summed delta, the time span covered and a confidence
 * measuring how consistently the deltas point the same way. AdvanceBuffer, AggregateMovementEvents
 * and ResetBuffer share the queue under one lock. Extension methods then test a result for a drag,
 * a swipe or a direction near up, down, left or right. They use the Angle helper to compare angles
 * across the wrap-around.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class MovementAggregator : IMovementAggregator
    {
        private const int QueueCapacity = 1000;
        private const int BufferSizeMs = 1000;
        /// <summary>
        /// 22.5 degrees in radians; a delta must be within this of its neighbours to count as
        /// consistent.
        /// </summary>
        private const double MaxAllowedAngle = 22.5 / 180 * System.Math.PI;

        private readonly Queue<TimestampedVector2> _history = new Queue<TimestampedVector2>(QueueCapacity);
        private readonly object _historyLock = new object();

        public void AdvanceBuffer(TimestampedVector2 movementDelta)
        {
            lock (_historyLock)
            {
                // Remove old entries
                if (_history.Count > 1)
                {
                    var oldest = _history.Peek();
                    // Drops entries older than BufferSizeMs relative to the new delta's timestamp.
                    // Pruning only runs when at least two entries are held, so a single stale
                    // entry survives until the next call.
                    while (movementDelta.Timestamp - oldest.Timestamp > BufferSizeMs)
                    {
                        _history.Dequeue();
                        if (_history.Count == 0)
                        {
                            break;
                        }
                        oldest = _history.Peek();
                    }
                    // Dequeues once when 1000 or more entries are held, so this enqueue does not
                    // take the count above 1000.
                    if (_history.Count > (QueueCapacity - 1))
                    {
                        _history.Dequeue();
                    }
                }
                _history.Enqueue(movementDelta);
            }
        }

        public MovementResult AggregateMovementEvents()
        {
            return AggregateMovementEvents(maxDurationMs: BufferSizeMs, minVectorLength: 0, maxVectorLength: 1);
        }

        public MovementResult AggregateMovementEvents(int maxDurationMs, double minVectorLength, double maxVectorLength)
        {
            TimestampedVector2[] history;

            lock (_historyLock)
            {
                // An empty history returns default(MovementResult), whose IsValid is false, so
                // every extension test below returns false for it.
                if (_history.Count < 1)
                {
                    // Confidence is zero basically, since there is no data
                    return new MovementResult();
                }

                // Copy history to a new list, ordered newest to oldest
                history = _history.Reverse().ToArray();
            }

            int goodMovements = 0;
            int nrGoodHits = 0;
            int actualBufferSizeMs = 0;
            // The newest delta is the reference. Its timestamp anchors the time window and its
            // direction is what older deltas are compared against, but it is not added to
            // totalDelta.
            var latest = history[0];
            var lastDirection = latest.Vector2;
            var totalDelta = Vector2.Zero;

            // Index 0 is the reference and the oldest entry is only read as prevHit, so with fewer
            // than three entries the loop body never runs.
            for (int i = 1; i < history.Length - 1; i++)
            {
                var hit = history[i];
                var hitVector = hit.Vector2;
                var hitLength = hitVector.Length();
                // Deltas outside the length range are skipped entirely, neither counted nor
                // summed.
                if (hitLength < minVectorLength || hitLength > maxVectorLength)
                {
                    continue;
                }

                var timeSinceLatest = latest.Timestamp - hit.Timestamp;
                if (timeSinceLatest > maxDurationMs)
                {
                    // Crop new hits to maxDurationMs
                    break;
                }

                var prevHit = history[i + 1];
                var prevHitVector = prevHit.Vector2;
                // Span from the newest timestamp back to the entry just older than the current
                // one. After the loop it reflects the last accepted entry.
                actualBufferSizeMs = (int)(latest.Timestamp - prevHit.Timestamp);

                nrGoodHits++;
                totalDelta = totalDelta + hitVector;

                // Unsigned angle difference folded into [0, π]. Angles of 350° and 10° give |340°
                // − 180°| = 160°, so the result is 180° − 160° = 20°.
                var angle = System.Math.PI - System.Math.Abs(System.Math.Abs(hitVector.Angle() - lastDirection.Angle()) - System.Math.PI);
                var angleP = System.Math.PI - System.Math.Abs(System.Math.Abs(hitVector.Angle() - prevHitVector.Angle()) - System.Math.PI);

                // A delta counts as consistent only if it lies within 22.5° of both the newest
                // delta and the next older delta.
                if (angle < MaxAllowedAngle && angleP < MaxAllowedAngle)
                {
                    goodMovements++;
                }
            }

            // Floating-point division: with no accepted entries this is 0/0, which is NaN, and NaN
            // fails the confidence comparison in IsDragging.
            var confidence = (double)goodMovements / nrGoodHits;

            return new MovementResult(confidence, totalDelta, actualBufferSizeMs);
        }

        public void ResetBuffer()
        {
            lock (_historyLock)
            {
                _history.Clear();
            }
        }
    }

    public struct MovementResult
    {
        public readonly double Confidence;
        public readonly Vector2 Direction;
        public readonly int DeltaTime;
        /// <summary>
        /// Set only by the constructor, so a default instance reads false.
        /// </summary>
        public readonly bool IsValid;

        public MovementResult(double confidence, Vector2 direction, int deltaTime)
        {
            Confidence = confidence;
            Direction = direction;
            DeltaTime = deltaTime;
            IsValid = true;
        }
    }

    public static class MovementResultExtensions
    {
        /// <summary>
        /// A drag needs mostly consistent directions (confidence above 0.75), a span longer than
        /// timeMs and a summed delta longer than 0.1.
        /// </summary>
        public static bool IsDragging(this MovementResult movement, int timeMs = 200)
        {
            return movement.IsValid && movement.Confidence > 0.75 && movement.DeltaTime > timeMs && movement.Direction.Length() > 0.1;
        }

        public static bool IsSwipe(this MovementResult movement)
        {
            // A swipe is a short, large movement: span strictly between 25 and 150 and summed
            // length above 0.2, whatever the confidence.
            return movement.IsValid && movement.DeltaTime < 150 && movement.DeltaTime > 25 && movement.Direction.Length() > 0.2;
        }

        private static readonly Angle Up = new Vector2(0.0, 1.0).Angle();
        private static readonly Angle Down = new Vector2(0.0, -1.0).Angle();
        private static readonly Angle Left = new Vector2(-1.0, 0.0).Angle();
        private static readonly Angle Right = new Vector2(1.0, 0.0).Angle();

        /// <summary>
        /// Compares the summed delta's direction with a fixed axis direction using the wrapped
        /// difference. Any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsDirectionCloseToReferenceDirection(this MovementResult movement, SimpleDirection referenceDirection, double angleThresholdInDegrees)
        {
            if (!movement.IsValid)
            {
                return false;
            }

            var maxAngle = Angle.FromDegrees(angleThresholdInDegrees);
            switch (referenceDirection)
            {
                case SimpleDirection.Up:
                    return ((Angle)movement.Direction.Angle()).Difference(Up) <= maxAngle;
                case SimpleDirection.Down:
                    return ((Angle)movement.Direction.Angle()).Difference(Down) <= maxAngle;
                case SimpleDirection.Left:
                    return ((Angle)movement.Direction.Angle()).Difference(Left) <= maxAngle;
                case SimpleDirection.Right:
                    return ((Angle)movement.Direction.Angle()).Difference(Right) <= maxAngle;
                default:
                    throw new System.ArgumentOutOfRangeException("referenceDirection");
            }
        }
    }

    public struct Angle
    {
        private readonly double _radians;

        public static Angle FromDegrees(double degrees)
        {
            return new Angle(degrees / 180 * System.Math.PI);
        }

        public Angle(double radians)
        {
            _radians = radians;
        }

        public double ToDegrees()
        {
            return _radians / System.Math.PI * 180;
        }

        public double ToRadians()
        {
            return _radians;
        }

        /// <summary>
        /// Smallest unsigned difference in [0, π] for inputs whose raw difference lies within 2π.
        /// For example, 0.1 and 2π − 0.1 give π − |2π − 0.2 − π| = 0.2.
        /// </summary>
        public Angle Difference(Angle other)
        {
            return new Angle(System.Math.PI - System.Math.Abs(System.Math.Abs(_radians - other._radians) - System.Math.PI));
        }

        public static implicit operator double(Angle a)
        {
            return a._radians;
        }

        public static implicit operator Angle(double radians)
        {
            return new Angle(radians);
        }
    }
}
