/*
 * Builds a DisplayConfigConstraint for a given attribute and passes along the display
 * configuration strategy and screenpad it was constructed with, so every constraint it creates
 * watches the same two sources.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class DisplayConfigConstraintFactory : IConstraintFactory<DisplayConfigConstraintAttribute>
    {
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;
        private readonly IScreenpad _screenpad;

        public DisplayConfigConstraintFactory(IGetDisplayConfigurationStrategy getDisplayConfiguration, IScreenpad screenpad) 
        {
            _getDisplayConfiguration = getDisplayConfiguration;
            _screenpad = screenpad;
        }

        /// <summary>
        /// Each call returns a new constraint that subscribes to both sources and evaluates
        /// immediately.
        /// </summary>
        public IConstraint CreateConstraint(DisplayConfigConstraintAttribute constraintAttribute)
        {
            return new DisplayConfigConstraint(constraintAttribute, _getDisplayConfiguration, _screenpad);
        }
    }
}
