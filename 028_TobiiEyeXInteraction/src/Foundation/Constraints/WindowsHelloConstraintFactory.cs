/*
 * Reads the Windows Hello state once, in the constructor, and hands that same snapshot to every
 * constraint it creates, so changes after the factory is built are not reflected.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
