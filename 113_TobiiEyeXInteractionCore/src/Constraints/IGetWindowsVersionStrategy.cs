/*
 * Tests whether the running Windows version is at or above, or at or below, a given
 * WindowsVersionEnum value.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface IGetWindowsVersionStrategy
    {
        bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion);
        bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion);
    }
}
