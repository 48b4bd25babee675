/*
 * Listens on the interaction context for two battery saver signals. When either one arrives, it
 * switches off the matching user setting and records a statistic. The constructor registers both
 * handlers and keeps the returned tickets, and disposal hands those tickets back to unregister.
 * The IAsyncData payload is never read, so any state change on a signal counts as a turn-off.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;

using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Foundation.BatterySaverMode
{
    public sealed class BatterySaverStateHandler : DisposableBase
    {
        private readonly IContext _context;
        private readonly IUserSettings _userSettings;
        private readonly IRecordStatistics _recordStatistics;

        /// <summary>
        /// Tickets returned by registration; a value of zero is treated as no registration and
        /// skipped at disposal.
        /// </summary>
        private readonly int _ticketBatterSaverEnabled;
        private readonly int _ticketBatterSaverNotificationEnabled;

        public BatterySaverStateHandler(IContext context, IUserSettings userSettings, IRecordStatistics recordStatistics)
        {
            _context = context;
            _userSettings = userSettings;
            _recordStatistics = recordStatistics;

            // Registration happens in the constructor, so a handler can fire as soon as it
            // returns, even before the caller has stored the new object.
            _ticketBatterSaverEnabled =
                _context.RegisterStateChangedHandler("signal.batterysaver.turnoff", OnTurnOffBatterySaver);
            _ticketBatterSaverNotificationEnabled = _context.RegisterStateChangedHandler(
                "signal.batterysaver.notificationturnoff", OnTurnOffBatterySaverNotification);
        }

        private void OnTurnOffBatterySaver(IAsyncData asyncData)
        {
            this.LogInfo("Disabling Battery Saver feature");
            // Writes straight to user settings; a repeated signal sets false again and records the
            // statistic again.
            _userSettings.BatterySaver.Enabled = false;
            _recordStatistics.Record("batterysaver.disabled");
        }

        private void OnTurnOffBatterySaverNotification(IAsyncData asyncData)
        {
            this.LogInfo("Disabling Battery Saver feature notifications");
            _userSettings.BatterySaver.NotificationEnabled = false;
            _recordStatistics.Record("batterysaver.notificationdisabled");
        }

        protected override void DisposeManagedResources()
        {
            if (_ticketBatterSaverEnabled != 0)
            {
                // Each unregister call has its own try block, so a failure on the first still lets
                // the second run. Only InteractionApiException is caught; any other exception
                // escapes disposal.
                try
                {
                    _context.UnregisterStateChangedHandler(_ticketBatterSaverEnabled);
                }
                catch (InteractionApiException ex)
                {
                    this.LogDebug("Failed to un-register a state change handler: ", ex);
                }
            }

            if (_ticketBatterSaverNotificationEnabled != 0)
            {
                try
                {
                    _context.UnregisterStateChangedHandler(_ticketBatterSaverNotificationEnabled);
                }
                catch (InteractionApiException ex)
                {
                    this.LogDebug("Failed to un-register a state change handler: ", ex);
                }
            }
        }
    }
}
