using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Compares the running Windows version against a given version.
    /// </summary>
    public interface IEnvironmentHelper
    {
        bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion);
        bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion);
    }
}
