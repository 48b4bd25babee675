namespace Tobii.Configuration.Common.EyeTrackerConnection
{
    /// <summary>
    /// Gives the licence key the eye tracker connection is opened with; empty when there is none.
    /// </summary>
    public interface ILicenseKeyProvider
    {
        string GetLicenseKey();
    }
}
