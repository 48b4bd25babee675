/*
 * Builds a WindowsVersionConstraint for each attribute with the one shared version strategy. That
 * constraint checks both the minimum and the maximum, and it throws ArgumentException when the
 * attribute's maximum is below its minimum.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
   public class WindowsMinVersionConstraintFactory : IConstraintFactory<WindowsVersionConstraintAttribute>
    {
        private readonly IGetWindowsVersionStrategy _getWindowsVersionStrategy;
        public WindowsMinVersionConstraintFactory(IGetWindowsVersionStrategy getWindowsVersionStrategy)
        {
            _getWindowsVersionStrategy = getWindowsVersionStrategy;
        }

        public IConstraint CreateConstraint(WindowsVersionConstraintAttribute constraintAttribute)
        {
            return new WindowsVersionConstraint(constraintAttribute, _getWindowsVersionStrategy);
        }
    }
}
