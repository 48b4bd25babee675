using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Tobii.Cx.Popup.Common.Logging
{
    /// <summary>
    /// The pop-up programs' log: one log4net logger named after the product.
    /// </summary>
    public static class Log
    {
        private const string LogConfigFileName = "log4net.config";

        private static ILog _log = LogManager.GetLogger(typeof(Log));

        /// <summary>
        /// Reads the log configuration from log4net.config beside the program, or else from the
        /// program's configuration file; the product name is the logger name and the "ProductName"
        /// property the configuration can use in its file paths.
        /// </summary>
        public static void Configure(string productName)
        {
            GlobalContext.Properties["ProductName"] = productName;

            var directory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location) ?? string.Empty;
            var configFile = new FileInfo(Path.Combine(directory, LogConfigFileName));
            if (configFile.Exists)
            {
                XmlConfigurator.ConfigureAndWatch(configFile);
            }
            else
            {
                XmlConfigurator.Configure();
            }

            _log = LogManager.GetLogger(productName);
        }

        public static void Debug(string message)
        {
            _log.Debug(message);
        }

        public static void Info(string message)
        {
            _log.Info(message);
        }

        public static void Info(string message, Exception exception)
        {
            _log.Info(message, exception);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        public static void Warn(string message)
        {
            _log.Warn(message);
        }

        public static void Warn(string message, Exception exception)
        {
            _log.Warn(message, exception);
        }

        public static void WarnFormat(Exception exception, string format, params object[] args)
        {
            _log.Warn(string.Format(format, args), exception);
        }

        public static void Error(string message)
        {
            _log.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            _log.Error(message, exception);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }

        public static void ErrorFormat(Exception exception, string format, params object[] args)
        {
            _log.Error(string.Format(format, args), exception);
        }

        public static void Fatal(string message, Exception exception)
        {
            _log.Fatal(message, exception);
        }
    }
}
