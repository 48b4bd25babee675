/*
 * Pairs a runnable with the function that decides whether it should run; the derived type adds the
 * settings-part type used to match availability changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.FeatureToggling
{
    public class TogglableFeature
    {
        public RunnableBase Feature { get; private set; }
        public Func<bool> IsFeatureEnabledFunc { get; private set; }

        public TogglableFeature(RunnableBase feature, Func<bool> isFeatureEnabledFunc)
        {
            Feature = feature;
            IsFeatureEnabledFunc = isFeatureEnabledFunc;
        }
    }

    public class TogglableFeatureWithAvailability : TogglableFeature
    {
        /// <summary>
        /// Compared for exact equality with the changed constraint's type, so a base or derived
        /// type will not match.
        /// </summary>
        public Type AvailabilityType { get; }

        public TogglableFeatureWithAvailability(RunnableBase feature, Func<bool> isFeatureEnabledFunc, Type availabilityType) : 
            base(feature, isFeatureEnabledFunc)
        {
            AvailabilityType = availabilityType;
        }
    }
}
