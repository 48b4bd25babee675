using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Helper class that will help to aggregate finger movements into one final movement vector.
    /// Input, each calculated movement between frames.
    /// Output, smoothed out movement that can be injected into system cursor. 
    /// </summary>
    public interface IMovementAggregator
    {
        /// <summary>
        /// Append last registered movement to the internal buffer.
        /// </summary>
        /// <param name="movementDelta">movement between current and last frame.</param>
        void AdvanceBuffer(TimestampedVector2 movementDelta);


        /// <summary>
        /// Sum up movement vectors in the buffer to create final movement vector.
        /// </summary>
        MovementResult AggregateMovementEvents(int maxDurationMs, double minVectorLength, double maxVectorLength);


        /// <summary>
        /// Sum up movement vectors in the buffer to create final movement vector with default values for max size etc.
        /// </summary>
        MovementResult AggregateMovementEvents();

        /// <summary>
        /// Reset buffer of calculated movements.
        /// </summary>
        void ResetBuffer();
    }
}
