/*
 * Reads the Windows Hello state once, in the constructor, and gives that same snapshot to every
 * constraint it creates. Later changes in the real or emulated state are not seen by constraints
 * from this instance.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsHelloConstraintFactory : IConstraintFactory<WindowsHelloConstraintAttribute>
    {
        private readonly WindowsHelloState _windowsHelloState;

        public WindowsHelloConstraintFactory(IGetWindowsHelloStateStrategy getWindowsHelloStateStrategy)
        {
            _windowsHelloState = getWindowsHelloStateStrategy.CheckWindowsHelloState();
        }

        public IConstraint CreateConstraint(WindowsHelloConstraintAttribute constraintAttribute)
        {
            return new WindowsHelloConstraint(constraintAttribute, _windowsHelloState);
        }
    }
}
