/*
 * Shows notifications by launching a registered custom URI scheme with a per-type argument.
 * ShowNotification refuses when the session watcher reports no active session, then maps each
 * notification type to its argument. Once-only types go through the TryLaunch overload that reads
 * a persisted flag first and sets it only after a successful launch. Other types use the plain
 * overload and are launched on every request. LaunchProtocol confirms through ProtocolHelper that
 * the scheme is registered before shell-executing the combined URI.
 */
using System;
using System.Diagnostics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications
{
    public class NotificationLauncher : INotificationLauncher
    {
        private readonly IUserSettings _userSettings;
        private readonly ISessionWatcher _sessionWatcher;
        /// <summary>
        /// Scheme prefix including the colon; each argument constant is appended to it, so the
        /// undim argument yields tobiieyetracking-notification:showundimnotification.
        /// </summary>
        private const string TobiiPortalNotificationsProtocol = "tobiieyetracking-notification:";
        private const string UnDimArg = "showundimnotification";
        private const string UnBlurArg = "showunblurnotification";
        private const string SnoozeArg = "showprivacyscreensnoozednotification";
        private const string EnrollmentArg = "showfaceidenrollmentneedednotification";
        private const string BatterySaveArg = "showbatterysavenotification";
        private const string BatterySaverActiveArg = "showbatterysaveractivenotification";

        public NotificationLauncher(IUserSettings userSettings,
                                    ISessionWatcher sessionWatcher)
        {
            _userSettings = userSettings;
            _sessionWatcher = sessionWatcher;
        }

        public bool ShowNotification(NotificationType notificationType)
        {
            this.LogInfo($"Show notification notificationType: {notificationType}");

            // Checked first, so while the session is inactive every type returns false and no
            // persisted flag is touched.
            if (!_sessionWatcher.SessionIsActive)
            {
                this.LogInfo($"Ignoring notification request since session is not active");
                return false;
            }
            
            switch (notificationType)
            {
                case NotificationType.BatterySave:
                    // Battery save, undim, unblur and Face ID enrollment are shown once through
                    // persisted flags; battery saver active and snoozed are shown on every call.
                    return TryLaunch(BatterySaveArg,
                                     () => _userSettings
                                         .PersistentSettings
                                         .BatterySaveToastShown,
                                     () => _userSettings
                                         .PersistentSettings
                                         .BatterySaveToastShown = true);
                case NotificationType.BatterySaverActive:
                    return TryLaunch(BatterySaverActiveArg);
                case NotificationType.UnDimScreen:
                    return TryLaunch(UnDimArg,
                                     () => _userSettings
                                         .PersistentSettings
                                         .UnDimScreenToastShown,
                                     () => _userSettings
                                         .PersistentSettings
                                         .UnDimScreenToastShown = true);
                case NotificationType.UnBlurScreen:
                    return TryLaunch(UnBlurArg,
                                     () => _userSettings
                                         .PersistentSettings
                                         .UnBlurScreenToastShown,
                                     () => _userSettings
                                         .PersistentSettings
                                         .UnBlurScreenToastShown = true);
                case NotificationType.PrivacyScreenSnoozed:
                    return TryLaunch(SnoozeArg);
                case NotificationType.FaceIDEnrollmentNeeded:
                    // This flag is stored under the security Face ID settings, not under
                    // PersistentSettings.
                    return TryLaunch(EnrollmentArg,
                                     () => _userSettings
                                         .Security
                                         .BlurScreen
                                         .FaceId
                                         .EnrollmentNeededToastShown,
                                     () => _userSettings
                                         .Security
                                         .BlurScreen
                                         .FaceId
                                         .EnrollmentNeededToastShown = true);
                default:
                    // An enum value with no case throws rather than returning false.
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }

        /// <summary>
        /// Used for repeatable notifications; no flag is read or written.
        /// </summary>
        private static bool TryLaunch(string protocolArgument)
        {
            return LaunchProtocol(protocolArgument);
        }

        /// <summary>
        /// The first delegate gates the launch, and the second runs only after a successful launch,
        /// so a failed launch leaves the notification eligible next time. False is returned both
        /// when it was already shown and when launching fails.
        /// </summary>
        private static bool TryLaunch(string notificationProtocolArgument,
                                      Func<bool> hasPreviouslyBeenShown,
                                      Action persistHasPreviouslyBeenShown)
        {
            var didLaunch = false;
            
            if (!hasPreviouslyBeenShown.Invoke())
            {
                didLaunch = TryLaunch(notificationProtocolArgument);
                
                if (didLaunch)
                {
                    persistHasPreviouslyBeenShown.Invoke();
                }
            }

            return didLaunch;
        }

        private static bool LaunchProtocol(string notificationProtocolArgument)
        {
            // If the scheme is not registered for the current user, nothing is started and false
            // is returned, so a once-only flag stays unset.
            bool result = ProtocolHelper.ProtocolExists(TobiiPortalNotificationsProtocol);
            if (!result)
            {
                return false;
            }

            // UseShellExecute lets the shell resolve the URI scheme to its registered handler
            // instead of treating the string as a file to run.
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = TobiiPortalNotificationsProtocol + notificationProtocolArgument
            };
            
            using (var process = new Process
            {
                StartInfo = startInfo
            })
            {
                // The Process object is disposed once Start returns and is not waited on. The result
                // only reports whether Start succeeded.
                return process.Start();
            }
        }
    }
}
