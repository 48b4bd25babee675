namespace Tobii.Statistics.Client.Common.Sessions
{
    /// <summary>
    /// Describes an amount of logging.
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// Don't log anything
        /// </summary>
        None = 0,
        /// <summary>
        /// Log general statistics like "app started" and "app stopped"
        /// </summary>
        GeneralStats = 1000,
        /// <summary>
        /// Log tobii stream engine usage
        /// </summary>
        TobiiUsage = 2000,
        /// <summary>
        /// Log desktop interaction
        /// </summary>
        DesktopInteraction = 3000,
        /// <summary>
        /// Log user content
        /// </summary>
        UserContent = 4000,
        /// <summary>
        /// Log biometric data
        /// </summary>
        Biometric = 5000,
        /// <summary>
        /// Log everything
        /// </summary>
        All = 65000
    }
}
