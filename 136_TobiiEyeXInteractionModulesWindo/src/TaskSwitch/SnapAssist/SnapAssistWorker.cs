using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist
{
    /// <summary>
    /// Snap Assist opens after a window is snapped to one side (Win+Left/Right); the tile the user dwells on gets
    /// the selection.
    /// </summary>
    internal class SnapAssistWorker : TaskSwitchWorker
    {
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly CacheRequest _cacheRequest;

        public SnapAssistWorker(WinEventWatcher winEventWatcher,
            IInputEngine inputEngine,
            IUserSettings userSettings,
            IWindowsCoreHighlightDisplay display,
            IThreadDispatcherPool dispatcherPool,
            User32Facade user32,
            IThrottledInvoker resumeChangeFocusInvoker,
            IThrottledInvoker unsubscribeFromWinEventsInvoker,
            IMouseFactory mouseFactory,
            ICursorPositionManager cpm,
            IStatisticsRecorder statisticsRecorder) : base(winEventWatcher, inputEngine, display, dispatcherPool, user32, resumeChangeFocusInvoker, unsubscribeFromWinEventsInvoker, mouseFactory, cpm)
        {
            _userSettings = userSettings;
            _statisticsRecorder = statisticsRecorder;
            _cacheRequest = new CacheRequest();
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
            InitShortcuts("WIN+Left", "WIN+Right");
        }

        protected override bool IsWindowsHighlightEnabled => _userSettings.WindowsCore.SnapAssist.WindowsHighlightsEnabled;
        protected override int DelayBeforeStartInteractionTime => _userSettings.WindowsCore.SnapAssist.SnapAssistFeatureGazeStartDelayTime;
        protected override string FeatureName => "Snap assist worker";
        protected override CacheRequest CacheRequest => _cacheRequest;
        protected override bool HasCustomActivationBehavior => false;
        protected override int GazeAwareTimespan => _userSettings.WindowsCore.SnapAssist.SnapAssistFeatureDelayTime;
        protected override int ResumeChangeFocusTime => _userSettings.WindowsCore.SnapAssist.ResumeChangeFocusTime;

        /// <summary>
        /// Snap Assist tiles take the selection after a dwell of the set delay.
        /// </summary>
        protected override bool HasGazeAwareBehavior(WindowsCoreInteractor taskSwitchInteractor) => true;

        protected override bool HasTentativeFocusBehavior(WindowsCoreInteractor taskSwitchInteractor) => false;

        protected override void EnableHighlights()
        {
        }

        protected override void OnActivateKeyTriggered()
        {
        }

        protected override void CloseTileAction()
        {
        }

        protected override KeyInputTriggerBase InitActivationTrigger() => null;

        protected override void RecordStatistics()
        {
            _statisticsRecorder.Record("windowscore.snapassist.selected");
        }
    }
}
