/*
 * Builds the head-direction algorithm selected by settings.Algorithm, passing it only the settings
 * fields that algorithm uses; each call returns a new instance.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public class DirectionAlgorithmFactory : IDirectionAlgorithmFactory
    {
        public IDirectionAlgorithm Create(DisplayAttentionSettings settings)
        {
            switch (settings.Algorithm)
            {
                case DisplayAttentionAlgorithm.FixedAngle:
                    return new FixedAngleDirectionAlgorithm(settings.ThresholdAngleDegrees,
                        settings.ReturnThresholdAngleDegrees);
                case DisplayAttentionAlgorithm.DynamicAngle:
                    return new DynamicAngleDirectionAlgorithm(settings.EnterScale, settings.ExitScale,
                        settings.CenterScale);
                case DisplayAttentionAlgorithm.RayCast:
                    return new RayCastDirectionAlgorithm(settings.RayCastScaleIntervalX,
                        settings.RayCastScaleIntervalY);
                default:
                {
                    // Any value outside the three handled cases, such as an integer cast to the
                    // enum, throws rather than returning a default algorithm.
                    throw new ArgumentOutOfRangeException("Algorithm");
                }
            }
        }
    }
}
