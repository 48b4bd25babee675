/*
 * Creates one TrackedMonitorConstraint per attribute, all sharing the provider injected here. Each
 * constraint subscribes to that provider's display settings event itself, so the factory holds no
 * state beyond the provider.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;


namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public sealed class TrackedMonitorConstraintFactory : IConstraintFactory<TrackedMonitorConstraintAttribute>
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public TrackedMonitorConstraintFactory(IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }


        public IConstraint CreateConstraint(TrackedMonitorConstraintAttribute constraintAttribute)
        {
            return new TrackedMonitorConstraint(_eyeTrackingScreenProvider, constraintAttribute);
        }
    }
}
