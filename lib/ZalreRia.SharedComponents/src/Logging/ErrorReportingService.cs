namespace ZalreRia.SharedComponents.Logging
{
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// The level from which the application's log records messages; setting it changes the root
    /// threshold of the log at once.
    /// </summary>
    public class ErrorReportingService
    {
        private LogLevel _level = LogLevel.Debug;

        internal ErrorReportingService()
        {
        }

        public LogLevel Level
        {
            get { return _level; }
            set
            {
                _level = value;
                var hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(Log).Assembly);
                hierarchy.Root.Level = Log.ToLog4NetLevel(value);
                hierarchy.RaiseConfigurationChanged(System.EventArgs.Empty);
            }
        }
    }
}
