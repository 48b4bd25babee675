namespace Briteza.Phoenix.Updater.Models
{
    /// <summary>
    /// Version of the application that is relevant (i.e. should be used).
    /// </summary>
    internal enum RelevantApplicationVersion
    {
        /// <summary>
        /// Case if the version is the one installed locally.
        /// </summary>
        LocalInstalled,

        /// <summary>
        /// Case if the version is the most recent one from server's installer.
        /// </summary>
        ServerInstaller,

        /// <summary>
        /// Case if the version is the uploaded version from server.
        /// </summary>
        ServerUpdate
    }
}
