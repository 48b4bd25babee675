/*
 * Creates a new WindowsVersionConstraint per attribute, all sharing the injected version strategy.
 * The constraint checks both the min and max bounds, and its ArgumentException for an inverted
 * range propagates from CreateConstraint.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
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
