/*
 * Immutable pair of primary and secondary head directions; the single-argument constructor sets
 * both to the same value, and Invalid holds Invalid in both.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public readonly struct HeadDirectionResult
    {
        public HeadDirectionResult(HeadDirection direction) : this(direction, direction)
        {
        }

        public HeadDirectionResult(HeadDirection primaryHeadDirection, HeadDirection secondaryHeadDirection)
        {
            PrimaryHeadDirection = primaryHeadDirection;
            SecondaryHeadDirection = secondaryHeadDirection;
        }

        public HeadDirection PrimaryHeadDirection { get; }
        public HeadDirection SecondaryHeadDirection { get; }

        public static readonly HeadDirectionResult Invalid =
            new HeadDirectionResult(HeadDirection.Invalid, HeadDirection.Invalid);
    }
}
