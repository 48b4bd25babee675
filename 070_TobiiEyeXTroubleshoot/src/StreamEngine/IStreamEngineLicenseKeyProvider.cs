/*
 * Contract that returns a license key as a string.
 */
namespace Tobii.EyeX.Troubleshoot.StreamEngine
{
    public interface IStreamEngineLicenseKeyProvider
    {
        string GetLicenseKey();
    }
}
