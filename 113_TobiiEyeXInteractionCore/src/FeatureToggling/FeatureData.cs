/*
 * Pairs a runnable feature with a callback that decides whether it should run, and in the derived
 * type also with the settings-part type whose availability constraints apply to it.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    public class TogglableFeature
    {
        public TogglableFeature(RunnableBase feature, Func<bool> isFeatureEnabledFunc)
        {
            Feature = feature;
            IsFeatureEnabledFunc = isFeatureEnabledFunc;
        }

        public RunnableBase Feature { get; }
        public Func<bool> IsFeatureEnabledFunc { get; }
    }

    public class TogglableFeatureWithAvailability : TogglableFeature
    {
        public TogglableFeatureWithAvailability(RunnableBase feature, Func<bool> isFeatureEnabledFunc, Type availabilityType)
            : base(feature, isFeatureEnabledFunc)
        {
            AvailabilityType = availabilityType;
        }

        /// <summary>
        /// Compared against ConstraintChangedEventArgs.Type by FeatureToggler to pick which
        /// features to re-evaluate.
        /// </summary>
        public Type AvailabilityType { get; }
    }
}
