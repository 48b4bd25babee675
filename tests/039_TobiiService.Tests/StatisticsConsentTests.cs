using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Statistics;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Tech.NETCommon.Logging.Tests;
using Tobii.Tech.NETCommon.Processes;
using Xunit;

namespace Tobii.Service.Tests
{
    /// <summary>
    /// Runs alone: the service started by the other tests records into the same machine-wide folder.
    /// </summary>
    [CollectionDefinition(nameof(StatisticsConsentTests), DisableParallelization = true)]
    [Collection(nameof(StatisticsConsentTests))]
    public class StatisticsConsentTests
    {
        [Fact]
        public void ConsentGivenThroughTheEngineLetsTheServiceStoreSessions()
        {
            using var consent = new MachineStatisticsConsent();
            // The engine's statistics and consent path, joined as its composer joins them.
            var engineStatistics = new StatisticsRecorderAndConsentController(new UsageStatisticsFactory(new AssemblyVersionProvider()));
            engineStatistics.Init("interaction.engine", new ProcessUserHelper(), "");
            var stateManager = new StateManager(new WindowsInstrumentation());
            using (engineStatistics)
            using (new StatisticsConsentObserver(stateManager, new UserSettings(), engineStatistics, new UserSessionWatcher()))
            {
                SetConsent(stateManager, engineStatistics, true);
                Assert.True(ServiceStoresASession());

                SetConsent(stateManager, engineStatistics, false);
                Assert.False(ServiceStoresASession());
            }
        }

        private static void SetConsent(StateManager stateManager, StatisticsRecorderAndConsentController engine, bool allow)
        {
            stateManager.SetState(StateBag.CreateForValue("signal.privacy.useracceptsstatistics", allow)).Wait();
            var watch = Stopwatch.StartNew();
            while (engine.GetAllowStatistics() != allow && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs the service's statistics module once, recording one key with a new value, and tells
        /// whether a session it stored holds it.
        /// </summary>
        private static bool ServiceStoresASession()
        {
            var logger = new ConsoleLogger(LogLevel.WARNING);
            var storage = new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Statistics"), logger);
            var earlier = storage.ListApplicationSessions("service").Select(file => file.Name).ToList();

            var id = Guid.NewGuid().ToString("N");
            var statistics = new StatisticsModuleHandler(new StatisticsHandler());
            statistics.Start(StartReason.SystemStart, StartCondition.Enabled);
            statistics.Record("service.started", id);
            statistics.StopAsync(StopReason.Termination).Wait();

            var sessionIO = new SessionIO(new UserInformation(storage, logger));
            return storage.ListApplicationSessions("service").Where(file => !earlier.Contains(file.Name)).Any(file =>
            {
                using (var session = sessionIO.ReadSession(file))
                {
                    return session.Entries().Any(e => e.ID == "service.started" && e.Arguments.Any(a => a.ToString() == id));
                }
            });
        }
    }
}
