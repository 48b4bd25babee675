/*
 * Reports the current Windows Hello state as a WindowsHelloState value for constraint checks.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface IGetWindowsHelloStateStrategy
    {
        WindowsHelloState CheckWindowsHelloState();
    }
}
