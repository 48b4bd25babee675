using System;
using System.IO;
using System.Linq;
using Tobii.Experience.Logging.Statistics;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Tech.NETCommon.Logging.Tests;
using Xunit;

namespace Tobii.Experience.Logging.Tests
{
    public class StatisticsRecorderTests : IDisposable
    {
        private const string App = "loggingtests";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "statistics-" + Guid.NewGuid().ToString("N"));
        private readonly MachineStatisticsConsent _consent = new MachineStatisticsConsent();

        public void Dispose()
        {
            _consent.Dispose();
            // The client may still be closing its session file on its own thread.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private StatisticsRecorderAndConsentController CreateRecorder()
        {
            var recorder = new StatisticsRecorderAndConsentController(new UsageStatisticsFactory(new AssemblyVersionProvider()));
            recorder.Init(App, null, _dir);
            return recorder;
        }

        private string[] RecordedKeys()
        {
            var logger = new ConsoleLogger(LogLevel.WARNING);
            var storage = new FolderStorage(_dir, logger);
            var sessionIO = new SessionIO(new UserInformation(storage, logger));
            return storage.ListApplicationSessions(App)
                          .SelectMany(file =>
                          {
                              using (var session = sessionIO.ReadSession(file))
                              {
                                  return session.Entries().Select(e => e.ID).ToList();
                              }
                          })
                          .Where(id => !id.StartsWith("common."))
                          .ToArray();
        }

        [Fact]
        public void NothingIsRecordedUntilTheUserAllowsStatistics()
        {
            using (var recorder = CreateRecorder())
            {
                Assert.False(recorder.GetAllowStatistics());
                recorder.Record("app.start");

                Assert.True(recorder.SetAllowStatistics(true));
                recorder.Record("app.shutdown");
            }

            Assert.Equal(new[] { "app.shutdown" }, RecordedKeys());
            using (var recorder = CreateRecorder())
            {
                Assert.True(recorder.GetAllowStatistics());
                Assert.True(recorder.SetAllowStatistics(false));
                recorder.Record("app.start");
            }

            Assert.Equal(new[] { "app.shutdown" }, RecordedKeys());
        }

        [Fact]
        public void OncePerSessionRecordsEachKeyAndArgumentsOnce()
        {
            using (var recorder = CreateRecorder())
            {
                recorder.SetAllowStatistics(true);
                recorder.RecordOncePerSession("display.count", 1);
                recorder.RecordOncePerSession("display.count", 1);
                recorder.RecordOncePerSession("display.count", 2);
                recorder.Record("app.start");
                recorder.Record("app.start");
            }

            Assert.Equal(new[] { "display.count", "display.count", "app.start", "app.start" }, RecordedKeys());
        }

        [Fact]
        public void OncePerSessionWithANullArgumentArrayIsRecordedOnce()
        {
            using (var recorder = CreateRecorder())
            {
                recorder.SetAllowStatistics(true);
                recorder.RecordOncePerSession("app.start", null);
                recorder.RecordOncePerSession("app.start", null);
            }

            Assert.Equal(new[] { "app.start" }, RecordedKeys());
        }
    }
}
