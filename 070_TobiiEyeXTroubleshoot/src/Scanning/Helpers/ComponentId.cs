namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    /// <summary>
    /// Primary categories used for organizing analysers and analyses results
    /// </summary>
    public enum ComponentId
    {
        /// <summary>
        /// Eye tracker hardware and driver component.
        /// </summary>
        Driver,

        /// <summary>
        /// Stream engine component.
        /// </summary>
        StreamEngine,

        /// <summary>
        /// Interaction engine component.
        /// </summary>
        InteractionEngine,

        /// <summary>
        /// Tobii Applications and services component
        /// </summary>
        TobiiApplicationsAndServices,

        /// <summary>
        /// Enabled monitors on Windows machine that are mandatory for eye tracking to work
        /// </summary>
        Monitor,

        /// <summary>
        /// HawkMonitorAnalyser reports under this id, apart from Monitor, which MonitorAnalyser
        /// uses. Values are implicit ordinals, so inserting a member earlier shifts the numbers of
        /// those after it.
        /// </summary>
        HawkMonitor
    }
}
