/*
 * Shows eye-tracking notifications by shell-launching a custom URI made from a fixed protocol
 * prefix and a per-type argument. Nothing is launched while the user session is inactive, or while
 * the protocol is not registered for the current user. Most types are shown at most once: a
 * persisted flag is read first and set only after a successful launch. The snooze notice has no
 * flag, so it may launch on every request. The result is false when nothing was started.
 */
using System;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications
{
    public class NotificationLauncher : INotificationLauncher
    {
        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;

        /// <summary>
        /// The trailing colon makes the URI scheme. ProtocolHelper strips it before the registry
        /// lookup.
        /// </summary>
        private const string TobiiPortalNotificationsProtocol = "tobiieyetracking-notification:";
        private const string UnDimArg = "showundimnotification";
        private const string TurnOnScreenArg = "showturnonscreennotification";
        private const string UnBlurArg = "showunblurnotification";
        private const string SnoozeArg = "showprivacyscreensnoozednotification";

        private const string EnrollmentArg = "showfaceidenrollmentneedednotification";

        public NotificationLauncher(IUserSettings userSettings, ISessionWatcher sessionWatcher)
        {
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
        }

        public bool ShowNotification(NotificationType notificationType)
        {
            this.LogInfo($"Show notification notificationType: {notificationType}");

            // Checked before any flag is read, so a request during an inactive session leaves the
            // shown flags untouched.
            if (!_sessionWatcher.SessionIsActive)
            {
                this.LogInfo("Ignoring notification request since session is not active");
                return false;
            }

            switch (notificationType)
            {
                case NotificationType.UnDimScreen:
                    return TryLaunch(UnDimArg,
                        () => _userSettings.PersistentSettings.UnDimScreenToastShown, 
                        () => _userSettings.PersistentSettings.UnDimScreenToastShown = true);
                case NotificationType.TurnOnScreen:
                    return TryLaunch(TurnOnScreenArg,
                        () => _userSettings.PersistentSettings.TurnOnScreenToastShown, 
                        () => _userSettings.PersistentSettings.TurnOnScreenToastShown = true);
                case NotificationType.UnBlurScreen:
                    return TryLaunch(UnBlurArg,
                        () => _userSettings.PersistentSettings.UnBlurScreenToastShown, 
                        () => _userSettings.PersistentSettings.UnBlurScreenToastShown = true);
                case NotificationType.PrivacyScreenSnoozed:
                    // No shown-flag, so this one is not limited to a single display.
                    return TryLaunch(SnoozeArg);
                case NotificationType.FaceIDEnrollmentNeeded:
                    return TryLaunch(EnrollmentArg,
                        () => _userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown,
                        () => _userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown = true);
                default:
                    // Enum values without a case throw instead of returning false.
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }

        private static bool TryLaunch(string protocolArgument)
        {
            return LaunchProtocol(protocolArgument);
        }

        private static bool TryLaunch(string notificationProtocolArgument, Func<bool> hasPreviouslyBeenShown, Action persistHasPreviouslyBeenShown)
        {
            bool launchedSuccessfully = false;

            // A failed launch does not set the flag, so the notification is tried again on the
            // next request.
            if (!hasPreviouslyBeenShown())
            {
                launchedSuccessfully = TryLaunch(notificationProtocolArgument);
                if (launchedSuccessfully)
                {
                    persistHasPreviouslyBeenShown();
                }
            }

            return launchedSuccessfully;
        }

        private static bool LaunchProtocol(string notificationProtocolArgument)
        {
            if (!ProtocolHelper.ProtocolExists(TobiiPortalNotificationsProtocol))
            {
                return false;
            }

            // UseShellExecute lets the shell resolve the URI handler. For example, UnDimScreen
            // launches "tobiieyetracking-notification:showundimnotification".
            var process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    FileName = TobiiPortalNotificationsProtocol + notificationProtocolArgument
                }
            };
            using (process)
            {
                // Process.Start returns false when it starts no new process resource; in that case
                // the shown flag stays unset.
                return process.Start();
            }
        }
    }
}
