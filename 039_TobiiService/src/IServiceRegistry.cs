namespace Tobii.Service
{
    /// <summary>
    /// Get service registry keys handling.
    /// </summary>
    internal interface IServiceRegistry
    {
        /// <summary>
        /// Read HKEY_CURRENT_USER key.
        /// </summary>
        /// <param name="key">Key value</param>
        /// <param name="defaultValue">If not found - return defaultValue</param>
        /// <param name="userSid">User Sid</param>
        string ReadEULA(string key, string defaultValue, string userSid);

        /// <summary>
        /// Write HKEY_CURRENT_USER key to contains a boolean flag indicating that the Eula has been accepted.
        /// </summary>
        /// <param name="key">Key value</param>
        /// <param name="value">Value</param>
        /// <param name="userSid">User Sid</param>
        bool WriteEULA(string key, string value, string userSid);
    }
}
