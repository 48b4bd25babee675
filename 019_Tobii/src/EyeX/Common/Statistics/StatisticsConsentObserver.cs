/*
 * Keeps the statistics recorder's consent flag in step with the user's choice from two sources. A
 * state notifier on signal.privacy.useracceptsstatistics pushes later changes straight to the
 * controller. A stored TransmitUsageData setting is read at construction and again on each session
 * logon, applied once, and then deleted from both registry locations so it is not applied again.
 * The lock stops two read-apply-delete passes from running in InitUserConsent at the same time.
 */
using System;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common.Statistics
{
    public class StatisticsConsentObserver : IDisposable
    {
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorderAndConsentController _statisticsRecorderAndConsentController;
        private readonly IUserSessionWatcher _userSessionWatcher;
        /// <summary>
        /// This field is not readonly because Dispose sets it to null after disposing it.
        /// </summary>
        private SimpleStateChangedNotifier<bool> _observer;
        private readonly object _lock = new object();

        public StatisticsConsentObserver(IStateManager stateManager, IUserSettings userSettings, IStatisticsRecorderAndConsentController statisticsRecorderAndConsentController, IUserSessionWatcher userSessionWatcher)
        {
            _userSettings = userSettings;
            _statisticsRecorderAndConsentController = statisticsRecorderAndConsentController;
            _userSessionWatcher = userSessionWatcher;
            _observer = stateManager.CreateSimpleStateChangedNotifier<bool>("signal.privacy.useracceptsstatistics", OnStatisticsConsentChanged);
            _userSessionWatcher.UserSessionChanged += UserSessionWatcherOnUserSessionChanged;

            InitUserConsent();
        }
        
        public void Dispose()
        {
            _userSessionWatcher.UserSessionChanged -= UserSessionWatcherOnUserSessionChanged;
            _observer?.Dispose();
            _observer = null;
        }

        private void InitUserConsent()
        {
            lock (_lock)
            {
                var acceptStatistics = _userSettings.TryGetBooleanSetting(RegistryKeys.CurrentUserSettingsRoot, "TransmitUsageData");
                // When no value is stored, the controller's current consent stays as it is. A
                // stored value replaces that consent and is then removed from both the per-user
                // key and the machine-wide PerUser key.
                if (acceptStatistics.HasValue)
                {
                    this.LogInfo($"Init consent to {acceptStatistics} from {_statisticsRecorderAndConsentController.GetAllowStatistics()}");
                    _statisticsRecorderAndConsentController.SetAllowStatistics(acceptStatistics.Value);
                    _userSettings.DeleteSetting(RegistryHive.CurrentUser, @"SOFTWARE\Tobii\EyeX", "TransmitUsageData");
                    _userSettings.DeleteSetting(RegistryHive.LocalMachine, @"SOFTWARE\Tobii\EyeX\PerUser\", "TransmitUsageData");
                }
            }
        }

        private void UserSessionWatcherOnUserSessionChanged(object sender, EventArgs e)
        {
            InitUserConsent();
        }

        private void OnStatisticsConsentChanged(bool userConsent)
        {
            // Failures from the controller are logged as warnings and not rethrown, so they do not
            // escape into the state notifier's callback.
            try
            {
                this.LogInfo($"Statistics consent changed to {userConsent}");
                _statisticsRecorderAndConsentController.SetAllowStatistics(userConsent);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to store user consent", ex);
            }
        }
    }
}
