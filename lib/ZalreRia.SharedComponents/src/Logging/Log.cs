namespace ZalreRia.SharedComponents.Logging
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using log4net;
    using log4net.Appender;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// The application log. Configure names the application and starts its log file under the
    /// user's local application data; until then messages go nowhere.
    /// </summary>
    public static class Log
    {
        private const string Pattern = "%date [%thread] %-5level %message%newline%exception";

        private static readonly object SyncRoot = new object();
        private static ILog _logger = LogManager.GetLogger(typeof(Log).Assembly, "ZalreRia");
        private static ConsoleAppender _consoleAppender;

        static Log()
        {
            ErrorReportingService = new ErrorReportingService();
        }

        public static ErrorReportingService ErrorReportingService { get; private set; }

        /// <summary>
        /// Writes the log to %LOCALAPPDATA%\Tobii\&lt;applicationName&gt;\Logs\&lt;applicationName&gt;.log.
        /// </summary>
        public static void Configure(string applicationName)
        {
            var logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tobii", applicationName, "Logs", applicationName + ".log");
            var layout = new PatternLayout(Pattern);
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = logFile,
                AppendToFile = true,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "5MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();

            lock (SyncRoot)
            {
                var hierarchy = Hierarchy;
                hierarchy.Root.AddAppender(appender);
                hierarchy.Root.Level = ToLog4NetLevel(ErrorReportingService.Level);
                hierarchy.Configured = true;
                _logger = LogManager.GetLogger(typeof(Log).Assembly, applicationName);
            }
        }

        /// <summary>
        /// Also writes the log to the console of the process <paramref name="consoleProcessId"/>;
        /// an id of zero or less stops writing to a console.
        /// </summary>
        public static void LogToConsole(string applicationName, int consoleProcessId, LogLevel level = LogLevel.Info)
        {
            lock (SyncRoot)
            {
                if (_consoleAppender != null)
                {
                    Hierarchy.Root.RemoveAppender(_consoleAppender);
                    _consoleAppender.Close();
                    _consoleAppender = null;
                    FreeConsole();
                }

                if (consoleProcessId <= 0)
                {
                    return;
                }

                if (!AttachConsole(consoleProcessId))
                {
                    _logger.Warn(string.Format(CultureInfo.InvariantCulture, "Could not attach to the console of process {0}.", consoleProcessId));
                    return;
                }

                var layout = new PatternLayout(applicationName + ": %-5level %message%newline%exception");
                layout.ActivateOptions();
                _consoleAppender = new ConsoleAppender { Layout = layout, Threshold = ToLog4NetLevel(level) };
                _consoleAppender.ActivateOptions();
                Hierarchy.Root.AddAppender(_consoleAppender);
                Hierarchy.Configured = true;
            }
        }

        public static void Debug(string message, Exception exception = null)
        {
            _logger.Debug(message, exception);
        }

        public static void Info(string message, Exception exception = null)
        {
            _logger.Info(message, exception);
        }

        public static void Warn(string message, Exception exception = null)
        {
            _logger.Warn(message, exception);
        }

        public static void Error(string message, Exception exception = null)
        {
            _logger.Error(message, exception);
        }

        public static void Fatal(string message, Exception exception = null)
        {
            _logger.Fatal(message, exception);
        }

        public static void DebugFormat(string format, params object[] args)
        {
            _logger.DebugFormat(CultureInfo.InvariantCulture, format, args);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            _logger.InfoFormat(CultureInfo.InvariantCulture, format, args);
        }

        public static void WarnFormat(string format, params object[] args)
        {
            _logger.WarnFormat(CultureInfo.InvariantCulture, format, args);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            _logger.ErrorFormat(CultureInfo.InvariantCulture, format, args);
        }

        public static void ErrorFormat(Exception exception, string format, params object[] args)
        {
            _logger.Error(string.Format(CultureInfo.InvariantCulture, format, args), exception);
        }

        internal static Level ToLog4NetLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return Level.Debug;
                case LogLevel.Info:
                    return Level.Info;
                case LogLevel.Warn:
                    return Level.Warn;
                case LogLevel.Error:
                    return Level.Error;
                default:
                    return Level.Fatal;
            }
        }

        private static Hierarchy Hierarchy
        {
            get { return (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly); }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();
    }
}
