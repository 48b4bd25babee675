/*
 * Declares inclusive checks of the running Windows version against a given version, in either
 * direction.
 */
namespace Tobii.Experience.Streaming.Domain.Windows
{
    public interface IEnvironmentHelper
    {
        bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion);
        bool IsWindowsVersionOrLower(WindowsVersionEnum windowsVersion);
    }
}
