/*
 * Builds a DisplayRotationConstraint for a given attribute. Every constraint it creates shares the
 * one rotation detector passed to the factory, and each subscribes to that detector's
 * RotationChanged event.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class DisplayRotationConstraintFactory : IConstraintFactory<DisplayRotationConstraintAttribute>
    {
        private IDisplayRotationDetector _displayRotationDetector;

        public DisplayRotationConstraintFactory(IDisplayRotationDetector displayRotationDetector)
        {
            _displayRotationDetector = displayRotationDetector;
        }

        public IConstraint CreateConstraint(DisplayRotationConstraintAttribute constraintAttribute)
        {
            // Each call returns a new instance; nothing is cached.
            return new DisplayRotationConstraint(constraintAttribute, _displayRotationDetector);
        }
    }
}
