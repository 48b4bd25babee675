using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Statistics;
using Tobii.Tech.NETCommon.Logging.Tests;
using Xunit;

namespace Tobii.EyeX.Common.Statistics.Tests
{
    public class StatisticsConsentObserverTests : IDisposable
    {
        private const string ConsentPath = "signal.privacy.useracceptsstatistics";
        private readonly MachineStatisticsConsent _consent = new MachineStatisticsConsent();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "consent-" + Guid.NewGuid().ToString("N"));
        private readonly StatisticsRecorderAndConsentController _statistics;
        private readonly StateManager _stateManager = new StateManager(new NoInstrumentation());

        public StatisticsConsentObserverTests()
        {
            _statistics = new StatisticsRecorderAndConsentController(new UsageStatisticsFactory(new AssemblyVersionProvider()));
            _statistics.Init("engine", null, _dir);
        }

        public void Dispose()
        {
            _statistics.Dispose();
            Directory.Delete(_dir, true);
            _consent.Dispose();
        }

        private class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        private class NoSessionChanges : IUserSessionWatcher
        {
            public event EventHandler UserSessionChanged { add { } remove { } }
            public void Dispose() { }
        }

        private bool WaitForConsent(bool expected)
        {
            var watch = Stopwatch.StartNew();
            while (_statistics.GetAllowStatistics() != expected && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }
            return _statistics.GetAllowStatistics() == expected;
        }

        [Fact]
        public void Consent_set_at_the_privacy_state_reaches_the_statistics_service()
        {
            using (new StatisticsConsentObserver(_stateManager, new UserSettings(), _statistics, new NoSessionChanges()))
            {
                _stateManager.SetState(StateBag.CreateForValue(ConsentPath, true)).Wait();
                Assert.True(WaitForConsent(true));

                _stateManager.SetState(StateBag.CreateForValue(ConsentPath, false)).Wait();
                Assert.True(WaitForConsent(false));
            }
        }

        [Fact]
        public void Old_registry_consent_is_moved_into_the_statistics_service_once()
        {
            using (var oldKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Tobii\EyeX"))
            {
                oldKey.SetValue("TransmitUsageData", "True");
            }

            using (new StatisticsConsentObserver(_stateManager, new UserSettings(), _statistics, new NoSessionChanges()))
            {
                Assert.True(_statistics.GetAllowStatistics());
            }
            Assert.Null(new UserSettings().TryGetBooleanSetting(@"HKEY_CURRENT_USER\SOFTWARE\Tobii\EyeX", "TransmitUsageData"));

            _statistics.SetAllowStatistics(false);
            using (new StatisticsConsentObserver(_stateManager, new UserSettings(), _statistics, new NoSessionChanges()))
            {
                Assert.False(_statistics.GetAllowStatistics());
            }
        }
    }
}
