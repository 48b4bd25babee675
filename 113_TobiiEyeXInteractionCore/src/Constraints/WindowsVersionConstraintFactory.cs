/*
 * Creates a WindowsVersionConstraint from a WindowsVersionConstraintAttribute and passes each new
 * constraint the one Windows-version lookup strategy given to the constructor.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsVersionConstraintFactory : IConstraintFactory<WindowsVersionConstraintAttribute>
    {
        private readonly IGetWindowsVersionStrategy _getWindowsVersionStrategy;

        public WindowsVersionConstraintFactory(
            IGetWindowsVersionStrategy getWindowsVersionStrategy
        )
        {
            _getWindowsVersionStrategy = getWindowsVersionStrategy;
        }

        /// <summary>
        /// Builds a fresh constraint on every call with no caching, so all constraints from one
        /// factory share the same strategy object.
        /// </summary>
        public IConstraint CreateConstraint(
            WindowsVersionConstraintAttribute constraintAttribute
        )
        {
            return new WindowsVersionConstraint(constraintAttribute, _getWindowsVersionStrategy);
        }
    }
}
