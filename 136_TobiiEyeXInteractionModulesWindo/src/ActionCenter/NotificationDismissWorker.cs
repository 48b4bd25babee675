/*
 * Dismisses a toast notification window after the user has looked at it and then looked away,
 * using the gaze timing of PopupDismissWorker. Closing finds the window's dismiss button through
 * UI Automation and taps it with emulated touch. Afterwards it restores the window that had the
 * foreground, if the tap moved focus to the notification. While gaze stays on the notification, a
 * highlight appears after a configured dwell, and the keep-open action briefly brings the
 * notification to the foreground. The dismiss area is the window rectangle grown by configured
 * amounts.
 */
using System;
using System.Reactive.Linq;

using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal class NotificationDismissWorker : PopupDismissWorker
    {
        private readonly IHighlightDisplay _highlightDisplay;
        private readonly User32Facade _user32;
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly DwellInvoker _highlightDwellInvoker;
        /// <summary>
        /// Allows one highlight at a time. TryHighlight clears it after drawing, and it is set
        /// again by the dwell invoker's second callback or after a dismissal.
        /// </summary>
        private bool _canHiglight = true;

        public NotificationDismissWorker(IHighlightDisplay highlightDisplay,
                                         User32Facade user32,
                                         IUserSettings userSettings,
                                         IWindowInfoManager windowInfoManager,
                                         IGazeManager gazeManager,
                                         IThrottledInvoker hasGazeInvoker,
                                         IThrottledInvoker closeInvoker,
                                         IThrottledInvoker keepOpenTimer,
                                         ICursorPositionManager cursorPositionManager,
                                         EyeTrackingScreenManager eyeTrackingScreenProvider,
                                         IStatisticsRecorder statisticsRecorder,
                                         IInputEmulationProvider inputEmulationProvider)
            : base(userSettings, windowInfoManager, gazeManager, hasGazeInvoker, closeInvoker, keepOpenTimer, eyeTrackingScreenProvider, cursorPositionManager, null)
        {
            _highlightDisplay = highlightDisplay;
            _user32 = user32;
            _userSettings = userSettings;
            _statisticsRecorder = statisticsRecorder;
            _inputEmulationProvider = inputEmulationProvider;

            // The dwell invoker receives every gaze change through HasGazeChanged. TryHighlight is
            // its action and the flag reset is its second callback, and the delay and relaxation
            // times are read from settings only once, at construction.
            _highlightDwellInvoker = new DwellInvoker(TryHighlight,
                () => { _canHiglight = true; },
                TimeSpan.FromMilliseconds(_userSettings.WindowsCore.ActionCenter.NotificationDismiss.HighlightDelayMs),
                TimeSpan.FromMilliseconds(_userSettings.WindowsCore.ActionCenter.NotificationDismiss.HighlightRelaxationTimeMs));
        }

        protected override void CloseAction()
        {
            try
            {
                // Captured before the tap so that the earlier foreground window can be restored
                // afterwards.
                var foregroundWindowBeforeDismiss = _user32.GetForegroundWindow();

                var notificationWindow = WindowHandle;

                // Takes the center of the first descendant whose automation id is DismissButton;
                // any failure in this chain ends in the catch below, which logs it.
                var pointToClick = AutomationElementWrapper.FromHandle(notificationWindow)
                    .FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElementWrapper.AutomationIdProperty, "DismissButton"))
                    .Current.BoundingRectangle.Center();

                _inputEmulationProvider.Touch.Tap(new Vector2(pointToClick.X, pointToClick.Y), 10);

                _highlightDisplay.ClearHighlightsOfType(FocusType.Popup);

                WaitAndRestoreForegroundWindow(foregroundWindowBeforeDismiss, notificationWindow);

                _canHiglight = true;
            }
            catch (Exception ex)
            {
                this.LogError("Error when closing popup", ex);
            }

            // Recorded after the try block, so the dismissal counter increases even when the tap
            // failed.
            _statisticsRecorder.Record("windowscore.actioncenter.notification.dismissed");
        }

        protected override void HasGazeChanged(bool hasGaze)
        {
            base.HasGazeChanged(hasGaze);
            // The base handling runs first under the worker's lock; the highlight dwell then
            // starts or stops with the same gaze state.
            _highlightDwellInvoker.Trigger(hasGaze);
        }

        protected override void KeepOpenAction()
        {
            var foregroundWindowBeforeDismiss = _user32.GetForegroundWindow();
            // The 20 ms pause lets the notification hold the foreground before the earlier window
            // is put back. The base class first calls this 100 ms after gaze arrives, then every
            // 4000 ms.
            _user32.SetForegroundWindow(WindowHandle);
            System.Threading.Thread.Sleep(20);
            _user32.SetForegroundWindow(foregroundWindowBeforeDismiss);
        }

        protected override Rectangle TransformDismissArea(Rectangle rect)
        {
            // Grows the rectangle by the configured width and height amounts, so the gaze area
            // around the notification is larger than the window itself.
            rect.Inflate(_userSettings.WindowsCore.ActionCenter.NotificationDismiss.InflateWidthAreaPx, _userSettings.WindowsCore.ActionCenter.NotificationDismiss.InflateHeigthAreaPx);
            return rect;
        }

        private void TryHighlight()
        {
            if (!_canHiglight)
                return;

            if (!_userSettings.WindowsCore.ActionCenter.NotificationDismiss.HighlightEnabled)
                return;

            // Highlights the bounds of the window's first automation child. If there is none,
            // nothing is drawn and the flag stays set, so a later dwell can try again.
            var automationWrapper = AutomationElementWrapper.FromHandle(WindowHandle)
                .FindFirst(TreeScope.Children, Condition.TrueCondition);

            if (automationWrapper == null)
                return;

            _canHiglight = false;
            _highlightDisplay.Highlight(automationWrapper.Current.BoundingRectangle, null, FocusType.Popup);
        }

        private void WaitAndRestoreForegroundWindow(IntPtr foregroundWindowBeforeDismiss, IntPtr notificationWindow)
        {
            // Nothing needs restoring when no window had the foreground before the tap.
            if (IntPtr.Zero == foregroundWindowBeforeDismiss)
            {
                return;
            }

            // After 50 ms, the earlier window is restored only if the notification now holds the
            // foreground; if another window took focus, it is left alone.
            System.Threading.Thread.Sleep(50);
            if (_user32.GetForegroundWindow() != notificationWindow)
            {
                return;
            }

            this.LogInfo("Restoring foreground window after PopupDismiss");
            _user32.SetForegroundWindow(foregroundWindowBeforeDismiss);
        }
    }
}
