using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Xunit;

namespace Tobii.Tech.NETCommon.Logging.Tests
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
            appender.AddFilter(new LevelRangeFilter { LevelMin = Level.Debug, LevelMax = Level.Fatal });
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            LoggingService.Init(provider);
            try
            {
                this.LogDebug("before the switch");
                LoggingService.SetLoggingLevelInfo();
                this.LogDebug("after the switch");
                this.LogWarning("tracker lost");
            }
            finally
            {
                LoggingService.Init(null);
                appender.Close();
            }

            var lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Contains("DEBUG before the switch", lines);
            Assert.Contains("WARN tracker lost", lines);
            Assert.DoesNotContain("DEBUG after the switch", lines);
        }

        [Fact]
        public void StatisticsAreRecordedOnlyWithConsentAndOncePerSessionKeysOnce()
        {
            using var consent = new MachineStatisticsConsent();
            const string app = "interactions";
            var dir = Path.Combine(Path.GetTempPath(), "statistics-" + Guid.NewGuid().ToString("N"));
            using (var recorder = new StatisticsRecorderAndConsentController(new UsageStatisticsFactory(new AssemblyVersionProvider())))
            {
                recorder.Init(app, null, dir);
                recorder.Record("app.start");
                Assert.False(recorder.GetAllowStatistics());

                Assert.True(recorder.SetAllowStatistics(true));
                recorder.RecordOncePerSession("snooze.activated", "tray");
                recorder.RecordOncePerSession("snooze.activated", "tray");
                recorder.RecordOncePerSession("snooze.activated", "hotkey");
            }

            var logger = new ConsoleLogger(LogLevel.WARNING);
            var storage = new FolderStorage(dir, logger);
            var sessionIO = new SessionIO(new UserInformation(storage, logger));
            var file = Assert.Single(storage.ListApplicationSessions(app));
            using (var session = sessionIO.ReadSession(file))
            {
                var entries = session.Entries().Where(e => !e.ID.StartsWith("common.")).ToList();
                Assert.Equal(new[] { "snooze.activated:tray", "snooze.activated:hotkey" },
                             entries.Select(e => e.ID + ":" + string.Join(",", e.Arguments)));
            }

            // The client may still be closing its session file on its own thread.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
