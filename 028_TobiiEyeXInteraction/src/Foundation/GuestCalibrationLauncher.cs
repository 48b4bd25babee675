/*
 * Starts the guest calibration flow when the user presses a configurable keyboard shortcut.
 * Running registers for changes to the shortcut setting, binds the current shortcut as a key-down
 * trigger and listens to input history; each history update is checked against the trigger, and a
 * match launches the flow unless one is already in progress. Halting undoes the registration, the
 * key acquisition and the input subscription.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class GuestCalibrationLauncher : RunnableBase
    {
        private readonly IInputAcquisitionProfileWrapper _inputAcquisitionProfile;
        private readonly IInputEngine _inputEngine;
        private readonly IUserSettings _userSettings;
        private readonly IConfigurationFlowLauncher _configurationFlowLauncher;
        private KeyInputTriggerBase _trigger;
        private bool _launching;
        private readonly object _lock = new object();

        /// <summary>
        /// Passes no snooze handler to the base class, so snooze events are not tracked for this
        /// feature.
        /// </summary>
        public GuestCalibrationLauncher(
            IInputAcquisitionProfileWrapper inputAcquisitionProfile,
            IInputEngine inputEngine,
            IUserSettings userSettings,
            IConfigurationFlowLauncher configurationFlowLauncher)
        {
            _inputAcquisitionProfile = inputAcquisitionProfile;
            _inputEngine = inputEngine;
            _userSettings = userSettings;
            _configurationFlowLauncher = configurationFlowLauncher;
        }

        protected override string FeatureName => "GuestCalibrationLauncher";

        protected override Task OnRun()
        {
            _userSettings.RegisterForChangeOf(x => x.GuestCalibrationLauncherSettings.Shortcut, BindShortcut);
            // Called directly as well so the current shortcut is bound right away, not only when
            // the setting changes.
            BindShortcut();
            _inputEngine.InputHistoryUpdated += InputEngineOnInputHistoryUpdated;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _userSettings.UnregisterForChangeOf(x => x.GuestCalibrationLauncherSettings.Shortcut, BindShortcut);
            if (_trigger != null)
            {
                _inputAcquisitionProfile.UnacquireKeyFrom(_trigger);
            }
            
            _inputEngine.InputHistoryUpdated -= InputEngineOnInputHistoryUpdated;
            return Task.CompletedTask;
        }

        private void BindShortcut()
        {
            // The lock keeps the release of the old trigger and the acquisition of the new one
            // from interleaving between concurrent calls.
            lock (_lock)
            {
                if (_trigger != null)
                {
                    _inputAcquisitionProfile.UnacquireKeyFrom(_trigger);
                    _trigger = null;
                }
                var shortcut = _userSettings.GuestCalibrationLauncherSettings.Shortcut ?? "";

                // An empty shortcut leaves _trigger cleared, so no trigger is active.
                if (string.IsNullOrEmpty(shortcut)) return;

                this.LogInfo($"Bind guest calibration to shortcut {shortcut}");
                var shortcutData = new ShortcutData(shortcut);
                _trigger = shortcutData.CreateTrigger(ButtonState.Down);
                _inputAcquisitionProfile.AcquireKeyFrom(_trigger);
            }
        }

        private async void InputEngineOnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            // Copies the field once so a rebind during this handler cannot swap or clear the
            // trigger between the null check and Update.
            var trigger = _trigger;
            if (trigger == null || !trigger.Update(e.History))
            {
                return;
            }

            // While a launch is being awaited, further matches are dropped; the flag is reset in
            // finally so a failed launch does not block later ones.
            if (_launching)
            {
                return;
            }

            _launching = true;
            try
            {
                this.LogInfo("Launching guest calibration triggered by shortcut");
                await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.GuestCalibration);
            }
            finally
            {
                _launching = false;
            }
        }
    }
}
