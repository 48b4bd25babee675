namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Facts about the installed system.
    /// </summary>
    public interface ISystemInformation
    {
        /// <summary>
        /// The installed version of the named application, or null when it is not known.
        /// </summary>
        string GetVersionOfApp(string applicationName);
    }
}
