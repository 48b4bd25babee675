using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Shared part of the monitor warp behaviors: while running, the behavior's target is offered to the
    /// mouse-triggered warp process manager, and its shortcut (when one is set) warps on press and calls
    /// OnButtonRelease on release. Trigger, shortcut and pointer settings are read from the user settings.
    /// </summary>
    public abstract class MonitorWarpBehaviorBase : RunnableBase, ISuspendable
    {
        private readonly IInputEngine _inputEngine;
        private readonly IInputAcquisitionProfileWrapper _inputAcquisitionProfile;
        private readonly IMouseTriggeredWarpProcessManager _mouseTriggeredWarpProcessManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;
        private readonly object _triggerLock = new object();
        private KeyInputTriggerBase _pressTrigger;
        private KeyInputTriggerBase _releaseTrigger;

        protected MonitorWarpBehaviorBase(
            IInputEngine inputEngine,
            IInputAcquisitionProfileWrapper inputAcquisitionProfile,
            ICursorWarper cursorWarper,
            IMouseTriggeredWarpProcessManager mouseTriggeredWarpProcessManager,
            IStatisticsRecorder statisticsRecorder,
            IUserSettings userSettings)
            : base(null)
        {
            _inputEngine = inputEngine;
            _inputAcquisitionProfile = inputAcquisitionProfile;
            _mouseTriggeredWarpProcessManager = mouseTriggeredWarpProcessManager;
            _statisticsRecorder = statisticsRecorder;
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
        }

        protected InputTrigger Trigger { get; private set; }

        /// <summary>
        /// Higher priorities are asked for a target first when the mouse moves.
        /// </summary>
        protected virtual int Priority => 0;

        protected abstract CursorWarpTarget GetWarpTarget();

        protected abstract void OnButtonRelease();

        protected abstract InputTrigger TriggerFromSetting(IUserSettings userSettings);

        protected abstract string ShortcutFromSetting(IUserSettings userSettings);

        protected abstract void UpdatePointerSettings(PointersSettings pointerSettings);

        protected override Task OnRun()
        {
            _mouseTriggeredWarpProcessManager.RegisterMouseTriggeredWarpProcess(Priority, GetWarpTarget);
            _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
            lock (_triggerLock)
            {
                AcquireShortcut();
            }
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            lock (_triggerLock)
            {
                UnacquireShortcut();
            }
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;
            _mouseTriggeredWarpProcessManager.UnRegisterMouseTriggeredWarpProcess(GetWarpTarget);
            return Task.CompletedTask;
        }

        private Task UpdateSettings(IUserSettings userSettings)
        {
            Trigger = TriggerFromSetting(userSettings);
            var shortcut = ShortcutFromSetting(userSettings);
            lock (_triggerLock)
            {
                UnacquireShortcut();
                _pressTrigger = null;
                _releaseTrigger = null;
                if (!string.IsNullOrEmpty(shortcut))
                {
                    var shortcutData = new ShortcutData(shortcut);
                    _pressTrigger = shortcutData.CreateTrigger(ButtonState.Down);
                    _releaseTrigger = shortcutData.CreateTrigger(ButtonState.Up);
                }
                if (IsRunning)
                {
                    AcquireShortcut();
                }
            }
            UpdatePointerSettings(userSettings.Pointers);
            return Task.CompletedTask;
        }

        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            KeyInputTriggerBase pressTrigger, releaseTrigger;
            lock (_triggerLock)
            {
                pressTrigger = _pressTrigger;
                releaseTrigger = _releaseTrigger;
            }

            if (pressTrigger != null && pressTrigger.Update(e.History))
            {
                var target = GetWarpTarget();
                _mouseTriggeredWarpProcessManager.RequestWarpTo(target, false, true);
                if (target.IsValid)
                {
                    _statisticsRecorder.Record($"{FeatureName}.shortcut.warped");
                }
            }

            if (releaseTrigger != null && releaseTrigger.Update(e.History))
            {
                OnButtonRelease();
            }
        }

        private void AcquireShortcut()
        {
            if (_pressTrigger != null && IsRunning)
            {
                _inputAcquisitionProfile.AcquireKeyFrom(_pressTrigger);
            }
        }

        private void UnacquireShortcut()
        {
            if (_pressTrigger != null)
            {
                _inputAcquisitionProfile.UnacquireKeyFrom(_pressTrigger);
            }
        }

        protected override void DisposeManagedResources()
        {
            _settingsUpdateHandler.Dispose();
            base.DisposeManagedResources();
        }
    }
}
