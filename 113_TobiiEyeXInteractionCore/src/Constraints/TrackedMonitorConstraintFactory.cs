/*
 * Creates a TrackedMonitorConstraint for each attribute. Every constraint shares the screen
 * provider given to the factory, so all of them follow the same tracked screen index.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public sealed class TrackedMonitorConstraintFactory : IConstraintFactory<TrackedMonitorConstraintAttribute>
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public TrackedMonitorConstraintFactory(IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }

        /// <summary>
        /// Each call subscribes a new constraint to the provider's change event.
        /// </summary>
        public IConstraint CreateConstraint(TrackedMonitorConstraintAttribute constraintAttribute)
        {
            return new TrackedMonitorConstraint(_eyeTrackingScreenProvider, constraintAttribute);
        }
    }
}
