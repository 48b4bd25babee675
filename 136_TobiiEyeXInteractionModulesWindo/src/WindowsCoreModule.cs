/*
 * Wires the Windows shell interaction features into a feature toggler. The constructor only stores
 * the injected features, process agent managers and touchpad manager. RegisterFeaturesIn then
 * binds each feature to a node in the settings tree. The taskbar, desktop, title bar and tray
 * features also take a predicate that requires a running touchpad. The shell experience host and
 * main explorer agent managers are registered as servicing runnables, each tied to the features
 * that depend on it. Their predicate is true whenever any of those features is running.
 */
using System.Linq;
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Edge;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Taskbar;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.WinTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TitleBarButtons;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TraySystemUtils;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop;
using Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter;
using Tobii.EyeX.Interaction.Modules.WindowsCore.DevicesStatisticsRecording;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    public class WindowsCoreModule : IModule
    {
        private readonly TaskbarFeature _taskbarFeature;
        private readonly AltTabFeature _altTabFeature;
        private readonly WinTabFeature _winTabFeature;
        private readonly SnapAssistFeature _snapAssistFeature;
        private readonly DesktopFeature _desktopFeature;
        private readonly TitleBarButtonsFeature _titleBarButtonsFeature;

        /// <summary>
        /// TraySystemUtilsFeature adds its agent to the shell experience host manager's agent at
        /// run time, which is why that manager is serviced by the tray feature below.
        /// </summary>
        private readonly ShellExperienceHostProcessAgentManager _shellExperienceHostProcessAgentManager;
        private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;
        private readonly StarProcessAgentManager _starProcessAgentManager;
        private readonly ActionCenterFeature _actionCenterFeature;
        
        private readonly TraySystemUtilsFeature _traySystemUtilsFeature;

        /// <summary>
        /// Read only inside the gating predicates in RegisterFeaturesIn, so touchpad state is
        /// checked each time the toggler evaluates them, not once at registration.
        /// </summary>
        private readonly ITouchpadManager _touchpadManager;

        private readonly EdgeFeature _edgeFeature;
        private readonly NotificationDismissFeature _notifactionDismissFeature;

        private readonly DeviceStatisticsRecordingFeature _deviceStatisticsRecordingFeature;

        /// <summary>
        /// Stores dependencies only and does no registration work; RegisterFeaturesIn must be
        /// called for any feature to be managed.
        /// </summary>
        internal WindowsCoreModule(TaskbarFeature taskbarFeature,
            AltTabFeature altTabFeature,
            WinTabFeature winTabFeature,
            SnapAssistFeature snapAssistFeature,
            DesktopFeature desktopFeature, 
            TitleBarButtonsFeature titleBarButtonsFeature,
            ShellExperienceHostProcessAgentManager shellExperienceHostProcessAgentManager,
            MainExplorerProcessAgentManager mainExplorerProcessAgentManager,
            StarProcessAgentManager starProcessAgentManager,
            ActionCenterFeature actionCenterFeature,
            TraySystemUtilsFeature traySystemUtilsFeature,
            EdgeFeature edgeFeature,
            ITouchpadManager touchpadManager,
            NotificationDismissFeature notifactionDismissFeature,
            DeviceStatisticsRecordingFeature deviceStatisticsRecordingFeature)
        {
            _taskbarFeature = taskbarFeature;
            _altTabFeature = altTabFeature;
            _winTabFeature = winTabFeature;
            _snapAssistFeature = snapAssistFeature;
            _titleBarButtonsFeature = titleBarButtonsFeature;
            _desktopFeature = desktopFeature;

            _shellExperienceHostProcessAgentManager = shellExperienceHostProcessAgentManager;
            _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
            _starProcessAgentManager = starProcessAgentManager;

            _actionCenterFeature = actionCenterFeature;

            _traySystemUtilsFeature = traySystemUtilsFeature;

            _edgeFeature = edgeFeature;

            _touchpadManager = touchpadManager;

            _notifactionDismissFeature = notifactionDismissFeature;

            _deviceStatisticsRecordingFeature = deviceStatisticsRecordingFeature;
        }

        /// <summary>
        /// Each registration pairs a runnable with a selector into the settings tree; some
        /// registrations also pass a predicate taking the runnable and the setting's enabled flag.
        /// </summary>
        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            // The predicate ignores its first argument and ANDs the setting with touchpad state.
            // With the taskbar setting on but no touchpad running, it yields false; with both
            // true, it yields true.
            featureToggler.RegisterRunnable(_taskbarFeature,
                settings => settings.WindowsCore.Taskbar, 
                (x, enabled) => enabled && _touchpadManager.IsAnyTouchpadRunning);

            featureToggler.RegisterRunnable(_desktopFeature,
                settings => settings.WindowsCore.DesktopSettings,
                (x, enabled) => enabled && _touchpadManager.IsAnyTouchpadRunning);

            featureToggler.RegisterRunnable(_titleBarButtonsFeature,
                settings => settings.WindowsCore.TitleBar,
                (x, enabled) => enabled && _touchpadManager.IsAnyTouchpadRunning);

            featureToggler.RegisterRunnable(_traySystemUtilsFeature,
                settings => settings.WindowsCore.SystemTrayUtils,
                (x, enabled) => enabled && _touchpadManager.IsAnyTouchpadRunning);

            // Registered without an extra predicate, unlike the four touchpad-gated features
            // above; this one reads its setting from the JustType branch rather than WindowsCore.
            featureToggler.RegisterRunnable(_edgeFeature,
                settings => settings.JustType.Edge);

            featureToggler.RegisterRunnable(_altTabFeature,
                settings => settings.WindowsCore.AppSwitcher.AltTab);

            featureToggler.RegisterRunnable(_winTabFeature,
                settings => settings.WindowsCore.AppSwitcher.WinTab);

            featureToggler.RegisterRunnable(_snapAssistFeature, 
                settings => settings.WindowsCore.SnapAssist);

            featureToggler.RegisterRunnable(_actionCenterFeature,
                settings => settings.WindowsCore.ActionCenter);

            // Reads a child node of the ActionCenter settings used for the feature above. Both
            // ActionCenterFeature and this feature are registered separately, each with its own
            // node.
            featureToggler.RegisterRunnable(_notifactionDismissFeature,
                settings => settings.WindowsCore.ActionCenter.NotificationDismiss);

            // Servicing features for shell experience host process agent
            featureToggler.RegisterServicingRunnable(_shellExperienceHostProcessAgentManager, 
                sequence => sequence.Any(t => t.IsRunning),
                _taskbarFeature,
                _actionCenterFeature,
                _traySystemUtilsFeature);

            // Servicing features for main explorer process agent
            featureToggler.RegisterServicingRunnable(_mainExplorerProcessAgentManager, 
                sequence => sequence.Any(t => t.IsRunning),
                _desktopFeature,
                _taskbarFeature,
                _snapAssistFeature,
                _winTabFeature);

            // The predicate passes the enabled flag straight through, so the Statistics setting
            // alone decides, with no touchpad requirement.
            featureToggler.RegisterRunnable(_deviceStatisticsRecordingFeature,
                settings => settings.Statistics,
                (x, enabled) => enabled);
        }
    }
}
