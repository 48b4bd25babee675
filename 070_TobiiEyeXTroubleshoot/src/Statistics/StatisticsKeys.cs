namespace Tobii.EyeX.Troubleshoot.Statistics
{
    /// <summary>
    /// The string values are the keys that get recorded. Editing a value starts a separate
    /// statistic rather than renaming the existing one.
    /// </summary>
    public static class StatisticsKeys
    {
        /// <summary>
        /// Sent as a tuple with all other started events.
        /// </summary>
        public const string TroubleshootStart = "troubleshoot.start"; //start troubleshoot, which version was started

        public const string TroubleshootQuit = "troubleshoot.quit"; //quit troubleshoot, which version was closed
        public const string TroubleshootCrashed = "troubleshoot.crasched";

        public const string TroubleshootTabOpenScan = "troubleshoot.tab.scan.selected";
        public const string TroubleshootScanStart = "troubleshoot.scan.start"; //scan view was opened

        public const string TroubleshootContactSupport = "troubleshoot.contactsupport.contactsupport";
        public const string TroubleshootCreateTicket = "troubleshoot.contactsupport.send"; //sent log files
    }
}
