namespace Tobii.EyeX.Branding.Framework
{
    /// <summary>
    /// What the host hands a branding's configuration and UI parts when it initializes them.
    /// </summary>
    public interface IBrandingContext
    {
    }
}
