using System;
using System.IO;
using Tobii.Experience.Logging;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using Tobii.Experience.Logging.Abstractions;
using Xunit;

namespace Tobii.Experience.Logging.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void Log4NetProviderWritesToTheAppenderAtTheSwitchedLevel()
        {
            var file = Path.Combine(Path.GetTempPath(), "log4net-" + Guid.NewGuid().ToString("N") + ".log");
            var provider = new Log4NetLoggerFactory();
            provider.GetLogger(typeof(LoggingTests));
            var appender = new FileAppender { File = file, Layout = new PatternLayout("%level %message%newline") };
            appender.AddFilter(new LevelRangeFilter { LevelMin = Level.Info, LevelMax = Level.Error });
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            LoggingService.Init(provider);
            try
            {
                this.LogDebug("before the switch");
                this.LogInfo("tracker connected");
                LoggingService.SetLoggingLevelDebug();
                this.LogDebug("after the switch");
            }
            finally
            {
                LoggingService.Init(null);
                appender.Close();
            }

            var lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Contains("INFO tracker connected", lines);
            Assert.Contains("DEBUG after the switch", lines);
            Assert.DoesNotContain("DEBUG before the switch", lines);
        }

        [Fact]
        public void ExtensionCallsGoToTheProviderGivenToInit()
        {
            var provider = new StoringLoggerFactory();
            LoggingService.Init(provider);
            try
            {
                this.LogWarning("calibration skipped");
                LoggingService.LogError<LoggingTests>("calibration failed");

                var stored = provider.GetStoringLoggerInstance();
                Assert.Contains("Warning: calibration skipped", stored.Warnings);
                Assert.Contains("ERROR: calibration failed", stored.Errors);
            }
            finally
            {
                LoggingService.Init(null);
            }

            Assert.IsType<DebugLogger>(LoggingService.GetLogger(typeof(LoggingTests)));
        }
    }
}
