/*
 * Moves the mouse cursor to the current gaze point when a configured keyboard shortcut goes down,
 * and can left-click when it is released. The shortcut string from user settings becomes a down
 * trigger and an up trigger. While running, the behavior listens to the input engine's history
 * updates and passes each history to the triggers. Only the start trigger's key is acquired
 * through the acquisition profile, both on run and after a shortcut change. The click-on-release
 * flag is re-read on every settings update.
 */
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    internal class ButtonWarpBehavior : RunnableBase, IAcquireInput
    {
        /// <summary>
        /// Replaced whenever the shortcut changes, so any key acquired for the old instance has to
        /// be released before this field is reassigned.
        /// </summary>
        private KeyInputTriggerBase _startTrigger;
        private KeyInputTriggerBase _finishTrigger;
        private readonly InputAcquisitionProfile _inputAcquisitionProfile;
        private readonly CursorWarper _cursorWarper;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IGazeManager _gazeManager;
        private readonly IUserSettings _userSettings;
        private readonly IInputEngine _inputEngine;
        /// <summary>
        /// Cached copy of ShouldPerformMouseClickOnRelease, refreshed by UpdateSettings, so the
        /// input handler does not read settings on each history update.
        /// </summary>
        private bool _clickOnWarp;

        public ButtonWarpBehavior(
            IGazeManager gazeManager,
            IUserSettings userSettings,
            IInputEngine inputEngine,
            InputAcquisitionProfile inputAcquisitionProfile,
            CursorWarper cursorWarper,
            ICursorPositionManager cursorPositionManager,
            IStatisticsRecorder statisticsRecorder)
        {
            _gazeManager = gazeManager;
            _userSettings = userSettings;
            _inputEngine = inputEngine;
            _inputAcquisitionProfile = inputAcquisitionProfile;
            _cursorWarper = cursorWarper;
            _cursorPositionManager = cursorPositionManager;
            _statisticsRecorder = statisticsRecorder;

            // The triggers are built before the callbacks are registered, so they already exist
            // when a change callback or input event first uses them.
            InitExplicitButtonTeleportTrigger(userSettings.Pointers.ButtonWarp.Shortcut);
            // Handles only shortcut changes by rebuilding the triggers; other settings changes go
            // through OnUserSettingsUpdated.
            userSettings.RegisterForChangeOf(X => X.Pointers.ButtonWarp.Shortcut, OnButtonWarpShortcutChange);
            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            UpdateSettings();
        }

        protected override void OnRun()
        {
            // Input is only evaluated between OnRun and OnHalt, because the subscription is made
            // here rather than in the constructor.
            _inputEngine.InputHistoryUpdated += UpdateAllBehavioursWithNewInput;

            AcquireCurrentExplicitTeleportKeys();
        }

        protected override void OnHalt()
        {
            UnacquireCurrentExplicitTeleportKeys();

            _inputEngine.InputHistoryUpdated -= UpdateAllBehavioursWithNewInput;
        }

        public void InitExplicitButtonTeleportTrigger(string shortcutString)
        {
            // Initialize Explicit teleport trigger
            ShortcutData shortcut = new ShortcutData(shortcutString);
            // Both triggers come from the same shortcut and differ only in button state: Down
            // starts the warp and Up drives the optional click.
            _startTrigger = shortcut.CreateTrigger(ButtonState.Down);
            _finishTrigger = shortcut.CreateTrigger(ButtonState.Up);
        }

        public IInputAcquisitionProfile GetAcquisitionProfile()
        {
            return _inputAcquisitionProfile;
        }

        private void OnButtonWarpShortcutChange()
        {
            // Must run before InitExplicitButtonTeleportTrigger replaces _startTrigger; otherwise
            // the old key would stay acquired with nothing left to release it.
            UnacquireCurrentExplicitTeleportKeys();
            InitExplicitButtonTeleportTrigger(_userSettings.Pointers.ButtonWarp.Shortcut);

            // When halted, nothing is acquired here; OnRun acquires the current trigger's key
            // later.
            if (IsRunning && _userSettings.Pointers.ButtonWarp.Enabled)
            {
                AcquireCurrentExplicitTeleportKeys();
            }
        }

        private void UpdateAllBehavioursWithNewInput(object sender, InputHistoryEventArgs e)
        {
            // Update returns true when the trigger fires for this history. Each trigger sees every
            // history, so press and release are detected independently.
            if (_startTrigger.Update(e.History))
            {
                Vector2 gazePosition = _gazeManager.LastLightlyFiltered.ToVector2();
                var cursorPositionRestore = CursorPositionRestore.AfterAtLeast1000ms;
                // The returned task is not awaited, so the statistics record below runs without
                // waiting for the warp to finish.
                _cursorWarper.WarpTo(gazePosition, cursorPositionRestore).ConfigureAwait(false);
                // Gaze coordinates are truncated to int for the record, e.g. (412.8, 90.3) is
                // stored as 412, 90.
                _statisticsRecorder.Record("buttonwarp.warped", (int)gazePosition.X, (int)gazePosition.Y);
            }

            // When _clickOnWarp is false, short-circuiting means _finishTrigger.Update is not
            // called at all.
            if (_clickOnWarp && _finishTrigger.Update(e.History))
            {
                InputHelper.MouseButtonAction(System.Windows.Input.MouseButton.Left,InputHelper.MouseAction.Click);
                var position = _cursorPositionManager.CurrentPosition;
                // CurrentPosition is nullable; the click still happens, but the statistic is
                // skipped when no position is known.
                if (position != null)
                    _statisticsRecorder.Record("buttonwarp.clicked", position.Value.X, position.Value.Y);
            }
        }

        private void AcquireCurrentExplicitTeleportKeys()
        {
            if (_startTrigger != null)
            {
                _inputAcquisitionProfile.AcquireKeyFrom(_startTrigger);
            }
        }

        private void UnacquireCurrentExplicitTeleportKeys()
        {
            if (_startTrigger != null)
            {
                _inputAcquisitionProfile.UnacquireKeyFrom(_startTrigger);
            }
        }

        private void OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            UpdateSettings();
        }

        private void UpdateSettings()
        {
            _clickOnWarp = _userSettings.Pointers.ButtonWarp.ShouldPerformMouseClickOnRelease;
        }
    }
}
