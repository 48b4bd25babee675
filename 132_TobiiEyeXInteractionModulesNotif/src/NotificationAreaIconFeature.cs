/*
 * Runs the notification-area icon as a runnable feature. OnRun subscribes to device-status, click,
 * menu, EULA and app-data events, sets the initial icon and then makes it visible. OnHalt hides
 * the icon, unsubscribes and clears the icon cache. UpdateIcon is the one place that chooses the
 * image, tooltip and menu text, from EULA acceptance, the quitting flag and the device status, and
 * it starts or stops the spinner to match. Quitting may go through a confirmation dialog, then
 * writes SystemQuit into the system configuration and offers a retry on IOException.
 * NotificationAreaModule hands the feature to a feature toggler.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon;
using Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.UWP;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea
{
    public class NotificationAreaIconFeature : RunnableBase
    {
        private readonly IExperienceNotifyIcon _experienceNotifyIcon;
        private readonly ISpinnerUpdater _spinnerUpdater;
        private readonly INotifyIconRepository _notifyIconRepository;
        private readonly ITrackingDeviceStatusProvider _trackingDeviceStatusProvider;
        private readonly ISystemLauncher _systemLauncher;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IEulaWatcher _eulaWatcher;
        private readonly ISystemConfigurationHelper _systemConfigurationHelper;
        private readonly IConfirmationDialogFactory _confirmationDialogFactory;
        private readonly IUserSettings _userSettings;
        private readonly IExperienceAppData _experienceAppData;

        /// <summary>
        /// Copied from the watcher. While false, UpdateIcon shows the GetStarted or TrackingPaused
        /// icon and ignores the device status.
        /// </summary>
        private bool _isEulaAccepted;

        /// <summary>
        /// Set by ButtonQuit and cleared only when the user declines a retry after an IOException.
        /// While it is true, UpdateIcon shows the quitting state.
        /// </summary>
        private bool _quitting;
        /// <summary>
        /// The most recently created dialog. It is used to stop a second dialog from opening and to
        /// read the "don't ask again" checkbox.
        /// </summary>
        private IConfirmationDialog _quitDialog;

        protected override string FeatureName => "Notification Area Icon";

        public NotificationAreaIconFeature(IExperienceNotifyIcon experienceNotifyIcon,
            ISpinnerUpdater spinnerUpdater, INotifyIconRepository notifyIconRepository,
            ITrackingDeviceStatusProvider trackingDeviceStatusProvider, ISystemLauncher systemLauncher,
            IStatisticsRecorder statisticsRecorder, ISystemConfigurationHelper systemConfigurationHelper,
            IConfirmationDialogFactory confirmationDialogFactory, IUserSettings userSettings, IEulaWatcher eulaWatcher, IExperienceAppData experienceAppData)
            : base(null)
        {
            _experienceNotifyIcon = experienceNotifyIcon;
            _spinnerUpdater = spinnerUpdater;
            _notifyIconRepository = notifyIconRepository;
            _trackingDeviceStatusProvider = trackingDeviceStatusProvider;
            _systemLauncher = systemLauncher;
            _statisticsRecorder = statisticsRecorder;
            _systemConfigurationHelper = systemConfigurationHelper;
            _confirmationDialogFactory = confirmationDialogFactory;
            _userSettings = userSettings;
            _eulaWatcher = eulaWatcher;
            _experienceAppData = experienceAppData;
        }

        protected override Task OnRun()
        {
            _trackingDeviceStatusProvider.EyeTrackingDeviceStatusChanged += EyeTrackingDeviceStatusChanged;
            _experienceNotifyIcon.MouseLeftClicked += MouseLeftClicked;
            _experienceNotifyIcon.ContextMenuOpenApp += ContextMenuOpenApp;
            _experienceNotifyIcon.ContextMenuQuit += ContextMenuQuit;
            _eulaWatcher.EulaAcceptanceChanged += EulaAcceptanceChanged;

            // Read before the first UpdateIcon so the initial icon matches the current EULA state.
            _isEulaAccepted = _eulaWatcher.IsEulaAccepted;

            _experienceAppData.DataChanged += ExperienceAppDataChanged;
            // Invokes the handler directly once so the current HasQuitOption is applied before the
            // icon is shown. The null args are never read.
            ExperienceAppDataChanged(_experienceAppData, null);
            // The icon image is set before Visible is turned on, so the icon never appears without
            // a chosen image.
            UpdateIcon();
            ShowIcon();
            return Task.CompletedTask;
        }

        private void ExperienceAppDataChanged(IExperienceAppData data, object args)
        {
            // If the settings are null or lack the key, HasQuitOption keeps its current value. The
            // stored value must be a boxed bool, or the cast throws InvalidCastException.
            if (data.LocalSettingsValues?.ContainsKey("HasQuitOption") ?? false)
            {
                _experienceNotifyIcon.HasQuitOption = (bool) data.LocalSettingsValues["HasQuitOption"];
            }
        }

        protected override Task OnHalt()
        {
            // Hiding stops the spinner first. The cache is cleared last, after no tick can read
            // from it anymore, because ClearCache disposes the cached icons.
            HideIcon();
            _trackingDeviceStatusProvider.EyeTrackingDeviceStatusChanged -= EyeTrackingDeviceStatusChanged;
            _experienceNotifyIcon.MouseLeftClicked -= MouseLeftClicked;
            _experienceNotifyIcon.ContextMenuOpenApp -= ContextMenuOpenApp;
            _experienceNotifyIcon.ContextMenuQuit -= ContextMenuQuit;
            _eulaWatcher.EulaAcceptanceChanged -= EulaAcceptanceChanged;
            _experienceAppData.DataChanged -= ExperienceAppDataChanged;
            _notifyIconRepository.ClearCache();
            return Task.CompletedTask;
        }

        private void EulaAcceptanceChanged(object sender, bool accepted)
        {
            // The accepted argument is ignored; the watcher's current value is read instead.
            _isEulaAccepted = _eulaWatcher.IsEulaAccepted;
            UpdateIcon();
        }

        private void ContextMenuOpenApp(object sender, EventArgs e)
        {
            _statisticsRecorder.Record("notificationareaicon.menuitem.openexperienceapp");

            NavigateToApp();
        }

        private void ContextMenuQuit(object sender, EventArgs e)
        {
            // While a quit dialog is open, further Quit menu clicks do nothing.
            if (_quitDialog?.IsOpened == true)
            {
                return;
            }

            // Once the user has ticked the dialog's checkbox in an earlier quit, later quits skip
            // the dialog and run ButtonQuit directly.
            if (_userSettings.PersistentSettings.SkipConfirmQuitDialog)
            {
                ButtonQuit();
                return;
            }

            // ButtonQuit is passed as the dialog's ConfirmAction.
            _quitDialog = _confirmationDialogFactory.Create(new ConfirmationDialogValues
            {
                Title = LanguageResources.NotificationAreaIcon_MessageBody_Title,
                Description = LanguageResources.NotificationAreaIcon_MessageBody_Description,
                ConfirmButtonName = LanguageResources.NotificationAreaIcon_MessageBody_ConfirmButtonName,
                ConfirmAction = ButtonQuit,
                CancelButtonName = LanguageResources.NotificationAreaIcon_MessageBody_CancelButtonName,
                CheckboxName = LanguageResources.NotificationAreaIcon_MessageBody_CheckboxName
            });
            _quitDialog.Show();
        }

        private void ButtonQuit()
        {
            // Persists the checkbox choice so later quits skip the dialog. On the skip path,
            // _quitDialog may be null or an earlier dialog.
            if (_quitDialog?.CheckboxChecked == true)
            {
                _userSettings.PersistentSettings.SkipConfirmQuitDialog = true;
            }

            _quitting = true;
            // With _quitting set, UpdateIcon shows the progress spinner if the EULA is accepted,
            // or the TrackingPaused icon if it is not.
            UpdateIcon();
            _statisticsRecorder.Record("notificationareaicon.menuitem.quitexperience");
            try
            {
                _systemConfigurationHelper.GetSystemConfiguration(out SystemConfiguration systemConfiguration);
                // Quitting is persisted as SystemQuit in the system configuration, not by
                // stopping this process.
                systemConfiguration.SystemQuit = true;
                _systemConfigurationHelper.WriteSystemConfiguration(systemConfiguration);
            }
            catch (System.IO.IOException)
            {
                // Yes retries by calling ButtonQuit recursively, so each further IOException asks
                // again. No clears _quitting and restores the icon for the real device status.
                if (MessageBox.Show(LanguageResources.NotificationAreaIcon_MessageBody_IOErrorMessageBody,
                        LanguageResources.NotificationAreaIcon_MessageBody_IOErrorMessageCaption,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                {
                    ButtonQuit();
                }
                else
                {
                    _quitting = false;
                    UpdateIcon();
                }
            }
        }

        private void MouseLeftClicked(object sender, EventArgs e)
        {
            _statisticsRecorder.Record("notificationareaicon.leftclick");

            NavigateToApp();
        }

        /// <summary>
        /// Checks whether the Experience app is installed, then opens either the app or the Windows
        /// Store. The launch statistic is recorded only after that open call completes.
        /// </summary>
        private async void NavigateToApp()
        {
            var isExperienceAppInstalled = await _systemLauncher.IsExperienceAppInstalled();
            this.LogDebug($"Checked if Experience app is installed. Is installed: {isExperienceAppInstalled}");
            if (isExperienceAppInstalled)
            {
                await _systemLauncher.OpenTheExperienceApp();
                _statisticsRecorder.Record("notificationareaicon.launch.experienceapp");
            }
            else
            {
                await _systemLauncher.OpenWindowsStore();
                _statisticsRecorder.Record("notificationareaicon.launch.windowsstore");
            }
        }

        private void EyeTrackingDeviceStatusChanged(object sender, EventArgs e) => UpdateIcon();

        private void UpdateIcon()
        {
            // Before EULA acceptance, the device status is ignored and a static icon is always
            // shown: GetStarted normally, or TrackingPaused while quitting. The menu item reads
            // "Try" instead of "Open".
            if (!_isEulaAccepted)
            {
                var iconInfo = ExperienceNotifyIconStateMapper.GetIconInfoFor(_quitting ? ExperienceNotifyIconState.TrackingPaused : ExperienceNotifyIconState.GetStarted);
                _experienceNotifyIcon.Text = iconInfo.iconText;
                _experienceNotifyIcon.ContextMenuOpenAppText = LanguageResources.NotificationAreaIcon_ContextMenuItem_TryExperienceApp;
                StopSpinner();
                _experienceNotifyIcon.Icon = _notifyIconRepository.GetIcon(iconInfo.iconName);
                return;
            }
            // A null status is treated as UnknownError, which the mapper shows as Error.
            var deviceStatus = _trackingDeviceStatusProvider.EyeTrackingDeviceStatus ?? EyeTrackingDeviceStatus.UnknownError;
            // While quitting, the status is forced to Configuring so the spinner runs until the
            // quit completes.
            if (_quitting)
            {
                deviceStatus = EyeTrackingDeviceStatus.Configuring;
            }

            // Example: a Tracking status maps to the Tracking state, giving ("Enabled", the
            // Tracking tooltip). A status missing from the mapper's table throws here, before the
            // switch.
            var (iconName, iconText) = ExperienceNotifyIconStateMapper.GetIconInfoFor(
                ExperienceNotifyIconStateMapper.GetStateBy(deviceStatus));

            _experienceNotifyIcon.Text = iconText;
            _experienceNotifyIcon.ContextMenuOpenAppText = LanguageResources.NotificationAreaIcon_ContextMenuItem_OpenExperienceApp;
            // The tooltip and menu text are already set at this point. Configuring and
            // Initializing set no static image, because the spinner's ticks supply the icon.
            switch (deviceStatus)
            {
                case EyeTrackingDeviceStatus.Configuring:
                case EyeTrackingDeviceStatus.Initializing:
                    StartSpinner();
                    break;

                case EyeTrackingDeviceStatus.DeviceNotConnected:
                case EyeTrackingDeviceStatus.NotAvailable:
                case EyeTrackingDeviceStatus.UnknownError:
                case EyeTrackingDeviceStatus.ConnectionError:
                case EyeTrackingDeviceStatus.InvalidConfiguration:
                case EyeTrackingDeviceStatus.Tracking:
                case EyeTrackingDeviceStatus.TrackingPaused:
                case EyeTrackingDeviceStatus.TrackingUnavailable:
                    {
                        // The spinner is stopped before the static icon is set. A tick that
                        // arrives afterwards sees the updater stopped and leaves this image in
                        // place.
                        StopSpinner();
                        _experienceNotifyIcon.Icon = _notifyIconRepository.GetIcon(iconName);
                        break;
                    }
                default:
                    return;
            }
        }

        private void ShowIcon()
        {
            _experienceNotifyIcon.Visible = true;
        }

        private void HideIcon()
        {
            StopSpinner();
            _experienceNotifyIcon.Visible = false;
        }

        private void StopSpinner()
        {
            _spinnerUpdater.Stop();
        }

        private void StartSpinner()
        {
            _spinnerUpdater.Start();
        }
    }

    /// <summary>
    /// Module wrapper that registers the icon feature with the feature toggler.
    /// </summary>
    public class NotificationAreaModule : IModule
    {
        private readonly NotificationAreaIconFeature _notificationAreaIconFeature;

        public NotificationAreaModule(NotificationAreaIconFeature notificationAreaIconFeature)
        {
            _notificationAreaIconFeature = notificationAreaIconFeature;
        }

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            // Registers the feature together with a selector that picks the NotificationArea.Icon
            // setting from the settings the toggler passes in.
            featureToggler.RegisterRunnable(
                _notificationAreaIconFeature,
                settings => settings.NotificationArea.Icon
            );
        }
    }
}
