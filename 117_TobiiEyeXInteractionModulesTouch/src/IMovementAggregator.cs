/*
 * A buffer contract for timestamped movement deltas. AdvanceBuffer takes one sample, the two
 * AggregateMovementEvents overloads produce a MovementResult, one of them with a duration limit
 * and minimum and maximum vector lengths, and ResetBuffer resets the buffer. A four-way
 * SimpleDirection enum sits alongside it.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public enum SimpleDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public interface IMovementAggregator
    {
        void AdvanceBuffer(TimestampedVector2 movementDelta);
        MovementResult AggregateMovementEvents(int maxDurationMs, double minVectorLength, double maxVectorLength);
        MovementResult AggregateMovementEvents();
        void ResetBuffer();
    }
}
