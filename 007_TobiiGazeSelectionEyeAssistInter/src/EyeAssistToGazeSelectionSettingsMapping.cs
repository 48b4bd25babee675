/*
 * Keeps Gaze Selection's settings store in step with the EyeAssist settings provider.
 * InitializeSettingsMapping copies each current provider value into the store, then subscribes to
 * that value's change event so later edits are copied too. Most values are copied as they are. The
 * activation method, keyboard dwell times, language file path, keyboard size and taskbar width go
 * through private helpers that convert or filter them first. Create the mapping, then call
 * InitializeSettingsMapping once: each further call attaches another full set of handlers, so
 * every later change would be written again for each call.
 */
using Tobii.GazeSelection.Common.Settings;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Client.Taskbar;
using ZalreRia.SharedComponents.EyeTrackerDevices.Standard;
using KeyboardSize = Tobii.GazeSelection.Common.Settings.KeyboardSize;

namespace Tobii.GazeSelection.EyeAssistInteraction
{
    /// <summary>
    /// One-way mapping: values flow from the EyeAssist provider into the Gaze Selection store, and
    /// nothing here reads the store back or pushes changes the other way.
    /// </summary>
    public class EyeAssistToGazeSelectionSettingsMapping
    {
        /// <summary>
        /// Source of every value and of every change event subscribed to in
        /// InitializeSettingsMapping.
        /// </summary>
        private readonly SettingsProvider _eyeAssistSettingsProvider;
        /// <summary>
        /// Destination for all mapped values; every write goes through StoreValue with a
        /// GazeSelectionSettings key.
        /// </summary>
        private readonly ISettingsStore _gazeSelectionSettingsStore;

        /// <summary>
        /// Only stores the two references, without null checks. No value is copied and no event is
        /// hooked until InitializeSettingsMapping runs.
        /// </summary>
        public EyeAssistToGazeSelectionSettingsMapping(
            SettingsProvider eyeAssistSettingsProvider,
            ISettingsStore gazeSelectionSettingsStore)
        {
            _eyeAssistSettingsProvider = eyeAssistSettingsProvider;
            _gazeSelectionSettingsStore = gazeSelectionSettingsStore;
        }

        /// <summary>
        /// Ensures that any possible changes that occur in the Eye Assist settings done after initialization are mapped onto the correct settings in Gaze Selection.
        /// </summary>
        public void InitializeSettingsMapping()
        {
            // Activation method.

            SetGazeSelectionActivationMethod(_eyeAssistSettingsProvider.GlobalActivationMethod);

            // Each setting follows the same pattern: push the current value first, then subscribe.
            // Without the initial push, the store would keep its old value until the user changed
            // the setting. The lambdas are never removed, so the provider keeps this object
            // reachable for as long as the provider lives.
            _eyeAssistSettingsProvider.GlobalActivationMethodChanged +=
                (s, a) => SetGazeSelectionActivationMethod(a.NewValue);

            // Switch Activation keyboard key.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSwitchTriggerKey,
                _eyeAssistSettingsProvider.GlobalSwitchActivationKeyboardKey.ToString());

            // The key is stored as its ToString text, both at start-up and on change, so the store
            // holds a string rather than the provider's key value.
            _eyeAssistSettingsProvider.GlobalSwitchActivationKeyboardKeyChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSwitchTriggerKey,
                        a.NewValue.ToString());

            // Bypass zoom.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.BypassZoom,
                _eyeAssistSettingsProvider.WindowsControlBypassZoom);

            _eyeAssistSettingsProvider.WindowsControlBypassZoomChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.BypassZoom,
                        a.NewValue);

            // Keyboard Sound.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSound,
                _eyeAssistSettingsProvider.WindowsControlKeyboardSound);

            _eyeAssistSettingsProvider.WindowsControlKeyboardSoundChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSound,
                        a.NewValue);

            // Maximize Applications.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.MaximizeExpandableTasks,
                _eyeAssistSettingsProvider.WindowsControlMaximizeExpandableTasks);

            _eyeAssistSettingsProvider.WindowsControlMaximizeExpandableTasksChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.MaximizeExpandableTasks,
                        a.NewValue);

            // Secondary Selection Enabled

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.SecondarySelectionEnabled,
                _eyeAssistSettingsProvider.WindowsControlSecondarySelectionEnabled);

            _eyeAssistSettingsProvider.WindowsControlSecondarySelectionEnabledChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.SecondarySelectionEnabled,
                        a.NewValue);

            // Tertiary Selection Enabled

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.TertiarySelectionEnabled,
                _eyeAssistSettingsProvider.WindowsControlTertiarySelectionEnabled);

            _eyeAssistSettingsProvider.WindowsControlTertiarySelectionEnabledChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.TertiarySelectionEnabled,
                        a.NewValue);

            // Word Prediction

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.UseWordPrediction,
                _eyeAssistSettingsProvider.WindowsControlUseWordPrediction);

            _eyeAssistSettingsProvider.WindowsControlUseWordPredictionChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.UseWordPrediction,
                        a.NewValue);

            // High Precision Zoom Speed

              _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.HighPrecisionScalingVelocity,
                _eyeAssistSettingsProvider.WindowsControlHighPrecisionScalingVelocity);

            // Zoom speed and duration are copied unchanged, with no unit conversion; the duration
            // keys on the store side are named in milliseconds.
            _eyeAssistSettingsProvider.WindowsControlHighPrecisionScalingVelocityChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.HighPrecisionScalingVelocity,
                        a.NewValue);

            // High Precision Zoom Duration

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.HighPrecisionZoomDurationInMilliseconds,
                _eyeAssistSettingsProvider.WindowsControlHighPrecisionZoomDuration);

            _eyeAssistSettingsProvider.WindowsControlHighPrecisionZoomDurationChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.HighPrecisionZoomDurationInMilliseconds,
                        a.NewValue);

            // Keyboard dwell times.

            SetKeyboardDwellTimes(_eyeAssistSettingsProvider.GlobalKeyboardDwellTime);

            // A named method is used here instead of a lambda, but it still only forwards to
            // SetKeyboardDwellTimes, so both dwell timeouts are recomputed together on every
            // change.
            _eyeAssistSettingsProvider.GlobalKeyboardDwellTimeChanged += EyeAssistSettingsProviderOnGlobalKeyboardDwellTimeChanged;

            // Language file path.

            SetGazeSelectionKeyboardLanguageFilePath(_eyeAssistSettingsProvider.WindowsControlKeyboardLanguageFilePath);

            // The helper ignores blank paths, so clearing the path in EyeAssist leaves the last
            // non-blank path in the store.
            _eyeAssistSettingsProvider.WindowsControlKeyboardLanguageFilePathChanged +=
                (s, a) => SetGazeSelectionKeyboardLanguageFilePath(a.NewValue);

            // Keyboard size.

            SetGazeSelectionKeyboardSize(_eyeAssistSettingsProvider.WindowsControlKeyboardSize);

            // The provider gives a percentage of the screen; the helper snaps it to the nearer of
            // the store's two keyboard sizes.
            _eyeAssistSettingsProvider.WindowsControlKeyboardSizeChanged +=
                (s, a) => SetGazeSelectionKeyboardSize(a.NewValue);

            // Standard Zoom Speed

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.StandardScalingVelocity,
                _eyeAssistSettingsProvider.WindowsControlStandardScalingVelocity);

            _eyeAssistSettingsProvider.WindowsControlStandardScalingVelocityChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.StandardScalingVelocity,
                        a.NewValue);

            // Standard Zoom Duration

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.StandardZoomDurationInMilliseconds,
                _eyeAssistSettingsProvider.WindowsControlStandardZoomDuration);

            _eyeAssistSettingsProvider.WindowsControlStandardZoomDurationChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.StandardZoomDurationInMilliseconds,
                        a.NewValue);

            // Task Visibility

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.TaskVisibility,
                _eyeAssistSettingsProvider.WindowsControlTaskVisibility);

            _eyeAssistSettingsProvider.WindowsControlTaskVisibilityChanged +=
                (s, a) => _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.TaskVisibility, a.NewValue);

            // Mouse Click Delay.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GlobalMouseClickDelayMouseUp,
                _eyeAssistSettingsProvider.GlobalMouseClickDelayMouseUp);

            _eyeAssistSettingsProvider.GlobalMouseClickDelayMouseUpChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GlobalMouseClickDelayMouseUp, a.NewValue);

            // Global Pause.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.IsGlobalPause,
                _eyeAssistSettingsProvider.GlobalPause);

            _eyeAssistSettingsProvider.GlobalPauseChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.IsGlobalPause, a.NewValue);

            // Dwell Time.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.InteractionDwellTime,
                _eyeAssistSettingsProvider.GlobalInteractionDwellTime);

            _eyeAssistSettingsProvider.GlobalInteractionDwellTimeChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.InteractionDwellTime, a.NewValue);

            // Taskbar size.

            SetGazeSelectionTaskbarWidth(_eyeAssistSettingsProvider.WindowsControlTaskbarSize);

            // The helper always starts from the store's default width, not the current width, so
            // repeated size changes don't compound.
            _eyeAssistSettingsProvider.WindowsControlTaskbarSizeChanged +=
                (s, a) => SetGazeSelectionTaskbarWidth(a.NewValue);

            // Autohide when using gaze mode.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GazeAutoHideTaskbar,
                _eyeAssistSettingsProvider.WindowsControlGazeAutoHideTaskbar);

            _eyeAssistSettingsProvider.WindowsControlGazeAutoHideTaskbarChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GazeAutoHideTaskbar, a.NewValue);

            // Autohide when using switch mode.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.SwitchAutoHideTaskbar,
                _eyeAssistSettingsProvider.WindowsControlSwitchAutoHideTaskbar);

            _eyeAssistSettingsProvider.WindowsControlSwitchAutoHideTaskbarChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.SwitchAutoHideTaskbar, a.NewValue);

            // Show track status.

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.ShowTrackStatusInTaskbar,
                _eyeAssistSettingsProvider.WindowsControlShowTrackStatusInTaskbar);

            _eyeAssistSettingsProvider.WindowsControlShowTrackStatusInTaskbarChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.ShowTrackStatusInTaskbar, a.NewValue);

            // Gather statistics

            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GatherStatisticsEnabled,
                _eyeAssistSettingsProvider.WindowsControlGatherStatisticsEnabled);

            _eyeAssistSettingsProvider.WindowsControlGatherStatisticsEnabledChanged +=
                (s, a) =>
                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.GatherStatisticsEnabled, a.NewValue);
        }

        /// <summary>
        /// Sets the activation method in Gaze Selection.
        /// </summary>
        /// <param name="method">Eye Assist's Activation Method.</param>
        private void SetGazeSelectionActivationMethod(
            ZalreRia.EyeAssist.Client.Interaction.ActivationMethod method)
        {
            // Maps EyeAssist's activation methods onto the two methods the store supports.
            switch (method)
            {
                // Switch clicking is the only value that selects Switch activation.
                case ZalreRia.EyeAssist.Client.Interaction.ActivationMethod.SwitchClick:

                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.ActivationMethod,
                        ActivationMethod.Switch);
                    break;

                case ZalreRia.EyeAssist.Client.Interaction.ActivationMethod.DwellClick:
                case ZalreRia.EyeAssist.Client.Interaction.ActivationMethod.BlinkClick:
                // Dwell, blink and any unlisted value all fall back to Dwell, so an unexpected
                // value never leaves the setting unchanged.
                default:

                    _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.ActivationMethod,
                        ActivationMethod.Dwell);
                    break;
            }

            // Writes the whole store to file at start-up and on every activation-method change. No
            // other write in this class is followed by this call.
            SettingsStorageHandler.WriteSettingsToFile(_gazeSelectionSettingsStore);
        }

        /// <summary>
        /// Keyboard dwell time for Gaze Selection's Keyboard.
        /// It has two dwell timeouts. The keyboard dwell
        /// time setting is the first dwell timeout. The second dwell
        /// timeout adds a ninth of the difference between 2000 ms and
        /// the "Global Keyboard Dwell Time", but never less than zero.
        /// </summary>
        /// <param name="globalKeyboardDwellTime"></param>
        private void SetKeyboardDwellTimes(int globalKeyboardDwellTime)
        {
            // The first timeout is the global keyboard dwell time itself.
            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardFirstActivationTimeout,
                globalKeyboardDwellTime);

            // The extra delay is a ninth of the gap up to 2000 ms, truncated toward zero by the
            // int cast. For example, 800 ms gives 1200 / 9 = 133.33, cast to 133.
            var secondActivationTimeout = (int) (0.1111111111111111*
                                                 (2000d - globalKeyboardDwellTime));

            // A dwell time above 2000 gives a negative gap. For 2500, -500 / 9 = -55.5, cast to
            // -55, then clamped here to 0.
            if (secondActivationTimeout < 0)
            {
                secondActivationTimeout = 0;
            }

            // The second timeout is the first plus the extra delay, so it is never shorter than
            // the first. With 800 the two timeouts are 800 and 933; with 2500 they are both 2500.
            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSecondActivationTimeout,
                globalKeyboardDwellTime + secondActivationTimeout);
        }

        /// <summary>
        /// Handler for GlobalKeyboardDwellTimeChanged; it passes on only the new value.
        /// </summary>
        private void EyeAssistSettingsProviderOnGlobalKeyboardDwellTimeChanged(object sender,
            SettingsChangedEventArgs<int> a)
        {
            // Recomputes and stores both timeouts from the new value alone; neither earlier
            // timeout is used.
            SetKeyboardDwellTimes(a.NewValue);
        }

        /// <summary>
        /// Sets the keyboard file path in Gaze Selection.
        /// </summary>
        /// <param name="eyeAssistKeyboardFilePath">The file path string.</param>
        private void SetGazeSelectionKeyboardLanguageFilePath(string eyeAssistKeyboardFilePath)
        {
            // Null, empty or whitespace-only paths are skipped, so the store keeps its previous
            // path.
            if (!string.IsNullOrWhiteSpace(eyeAssistKeyboardFilePath))
            {
                _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardLanguageFilePath,
                    eyeAssistKeyboardFilePath);
            }
        }

        /// <summary>
        /// Sets the keyboard size in Gaze Selection.
        /// </summary>
        /// <param name="sizeAsPercentOfScreen"></param>
        private void SetGazeSelectionKeyboardSize(int sizeAsPercentOfScreen)
        {
            // The integer values of the store's KeyboardSize members serve as percentages, so each
            // difference is the distance from the input percentage to that size.
            var thirtyThreePercentDiff = System.Math.Abs(sizeAsPercentOfScreen - (int) KeyboardSize.Large);

            // Math.Abs makes the comparison symmetric, so inputs above or below a size are
            // measured the same way.
            var twentyFourPercentDiff = System.Math.Abs(sizeAsPercentOfScreen - (int) KeyboardSize.Small);

            // Large is the starting choice and is replaced only when Small is strictly closer.
            var keyboardSize = KeyboardSize.Large;

            // Because the test is strict, an input equally far from both sizes stays Large.
            if (twentyFourPercentDiff < thirtyThreePercentDiff)
            {
                keyboardSize = KeyboardSize.Small;
            }

            // Only one of the two enum members is ever stored, whatever percentage the provider
            // reports.
            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.KeyboardSize, keyboardSize);
        }

        /// <summary>
        ///  Sets the taskbar width in Gaze Selection based on Eye Assist's selected setting.
        /// </summary>
        /// <param name="taskbarSize">The Eye Assist task bar size.</param>
        private void SetGazeSelectionTaskbarWidth(TaskbarSize taskbarSize)
        {
            // The factor scales the store's default taskbar width: Large doubles it, Medium
            // multiplies it by 1.5, and Small keeps it.
            double factor;

            switch (taskbarSize)
            {
                case TaskbarSize.Large:
                {
                    factor = 2d;
                    break;
                }
                case TaskbarSize.Medium:
                {
                    factor = 1.5;
                    break;
                }
                case TaskbarSize.Small:
                // Small and any unlisted size share the factor of 1, so an unexpected value gives
                // the default width.
                default:
                {
                    factor = 1d;
                    break;
                }
            }

            // The default is cast to int before scaling, and Floor rounds down any half produced
            // by the Medium factor. For example, a default of 61 with Medium gives 91.5, stored as
            // 91.
            var width = 
                (int)System.Math.Floor((int)GazeSelectionSettings.TaskbarWidth.DefaultValue * factor);
            // The width is only put in the store here; it is not written to file.
            _gazeSelectionSettingsStore.StoreValue(GazeSelectionSettings.TaskbarWidth, width);
        }
    }
}
