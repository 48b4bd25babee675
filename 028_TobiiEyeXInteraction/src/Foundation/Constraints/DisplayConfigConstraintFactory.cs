using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    /// <summary>
    /// Factory for <see cref="DisplayConfigConstraintAttribute"/>.
    /// </summary>
    public class DisplayConfigConstraintFactory : IConstraintFactory<DisplayConfigConstraintAttribute>
    {
        /// <summary>
        /// Held once and passed into every DisplayConfigConstraint this factory creates.
        /// </summary>
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayConfigConstraintFactory"/> class.
        /// </summary>
        /// <param name="getDisplayConfiguration">The display configuration service.</param>
        public DisplayConfigConstraintFactory(IGetDisplayConfigurationStrategy getDisplayConfiguration)
        {
            _getDisplayConfiguration = getDisplayConfiguration;
        }

        /// <summary>
        /// Creates a new <see cref="DisplayConfigConstraint"/> instance associated with provided 
        /// <paramref name="constraintAttribute"/>.
        /// </summary>
        /// <param name="constraintAttribute">The constraint attribute.</param>
        /// <returns>The created constraint.</returns>
        public IConstraint CreateConstraint(DisplayConfigConstraintAttribute constraintAttribute)
        {
            // Each call creates a new constraint, so attributes with identical settings still get
            // separate instances that share only the display configuration strategy.
            return new DisplayConfigConstraint(constraintAttribute, _getDisplayConfiguration);
        }
    }
}
