/*
 * Runs a shortcut-driven session around an explicit teleport request and then decides whether the
 * cursor goes back. On each input-history update, pressing the shortcut raises
 * ExplicitButtonTeleportTriggered, shows a fake pointer at the cursor's current spot and records
 * statistics. Releasing it either restores the saved cursor position or leaves the cursor where it
 * went, depending on the short-press setting and how long the key was held. Escape during a
 * session restores the cursor and ends the session. Only the start trigger's keys are acquired,
 * and only while running; the triggers are rebuilt whenever the shortcut setting changes.
 */
using System;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class MouseCloneBehavior : RunnableBase, IAcquireInput
    {
        private KeyInputTriggerBase _startTrigger;
        private KeyInputTriggerBase _finishTrigger;
        private readonly VirtualKeyTrigger _cancelTrigger;
        private readonly InputAcquisitionProfile _inputAcquisitionProfile;
        private readonly FakePointerVisualizerWindow _fakePointerVisualizerWindow;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IUserSettings _userSettings;
        private readonly IInputEngine _inputEngine;
        private DateTime _previousStartTeleportTime;
        /// <summary>
        /// True from a shortcut press until release or Escape; it gates both the cancel and the
        /// finish checks.
        /// </summary>
        private bool _inTeleport;
        private bool _teleportOnShortPress;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        internal event EventHandler ExplicitButtonTeleportTriggered = delegate { };

        public MouseCloneBehavior(IUserSettings userSettings, IInputEngine inputEngine, InputAcquisitionProfile inputAcquisitionProfile, FakePointerVisualizerWindow fakePointerVisualizerWindow,
            ICursorPositionManager cursorPositionManager, IStatisticsRecorder statisticsRecorder)
        {
            _userSettings = userSettings;
            _inputEngine = inputEngine;
            _inputAcquisitionProfile = inputAcquisitionProfile;
            _fakePointerVisualizerWindow = fakePointerVisualizerWindow;
            _cursorPositionManager = cursorPositionManager;
            _statisticsRecorder = statisticsRecorder;
            // Escape key-down cancels an active session.
            _cancelTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.Escape), ButtonState.Down);

            InitExplicitButtonTeleportTrigger(userSettings.Pointers.MouseClone.Shortcut);
            // A shortcut change rebuilds the triggers immediately, while other setting updates
            // only refresh the short-press flag through OnSettingsUpdated.
            userSettings.RegisterForChangeOf(x => x.Pointers.MouseClone.Shortcut, OnMouseCloneShortcutChange);
            userSettings.SettingsUpdated += OnSettingsUpdated;
            InitSettings();
        }

        private void OnMouseCloneShortcutChange()
        {
            // Must run before the triggers are replaced, because it releases keys through the
            // current _startTrigger; reversing the order would leave the old keys acquired.
            UnacquireCurrentExplicitTeleportKeys();
            InitExplicitButtonTeleportTrigger(_userSettings.Pointers.MouseClone.Shortcut);
            // Keys are re-acquired only while running with the feature enabled.
            if (IsRunning && _userSettings.Pointers.MouseClone.Enabled)
            {
                AcquireCurrentExplicitTeleportKeys();
            }
        }

        private void OnSettingsUpdated(object sender, Settings.Framework.SettingsUpdatedEventArgs e)
        {
            InitSettings();
        }

        private void InitSettings()
        {
            _teleportOnShortPress = _userSettings.Pointers.MouseClone.TeleportOnShortPress;
        }

        public IInputAcquisitionProfile GetAcquisitionProfile()
        {
            return _inputAcquisitionProfile;
        }

        protected override void OnRun()
        {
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
            var shortcutData = new ShortcutData(shortcutString);
            // Start fires on key down and finish on key up, so a session begins on press and
            // ends at the release.
            _startTrigger = shortcutData.CreateTrigger(ButtonState.Down);
            _finishTrigger = shortcutData.CreateTrigger(ButtonState.Up);
        }

        private void UpdateAllBehavioursWithNewInput(object sender, InputHistoryEventArgs e)
        {
            // Cancel is checked first, so Escape during a session wins over the shortcut triggers
            // for that update.
            if (_inTeleport && _cancelTrigger.Update(e.History))
            {
                _inTeleport = false;
                _cursorPositionManager.Restore();
                return;
            }

            // Because of the else-if, the finish trigger is not checked on the same update that
            // starts a session.
            if (_startTrigger.Update(e.History))
            {   
                ExplicitTeleport();
                _previousStartTeleportTime = DateTime.UtcNow;
                _inTeleport = true;
                // An unknown cursor position falls back to Vector2.Zero for the fake pointer.
                var mousePosition = _cursorPositionManager.CurrentPosition ?? Vector2.Zero;
                _fakePointerVisualizerWindow.ShowAt(mousePosition, 200);
                _statisticsRecorder.Record("mouse.clone.start");
            }
            else if (_inTeleport && _finishTrigger.Update(e.History))
            {
                // The cursor goes back unless short-press teleport is on and IsUtcOlderThanMs(400)
                // is false for the press time; with short-press on, a quick tap leaves the cursor
                // where it went, while a hold past 400 ms returns it.
                if (!_teleportOnShortPress || _previousStartTeleportTime.IsUtcOlderThanMs(400))
                {
                    _cursorPositionManager.Restore();
                    _statisticsRecorder.Record("mouse.clone.returned");
                }
                else
                {
                    _statisticsRecorder.Record("mouse.clone.warped");
                }
                // The fake pointer is hidden on both outcomes before the session ends.
                _fakePointerVisualizerWindow.HidePointer();
                _inTeleport = false;
            }
        }

        private void ExplicitTeleport()
        {
            ExplicitButtonTeleportTriggered(this, null);
        }

        private void AcquireCurrentExplicitTeleportKeys()
        {
            // The null check covers calls made before any trigger exists; only the start trigger's
            // keys are acquired.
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
    }
}
