/*
 * Declares a read-only contract that exposes a license key as a string.
 */
namespace Tobii.Experience.Streaming.Definitions
{
    public interface ILicenseProvider
    {
        string Key { get; }
    }
}
