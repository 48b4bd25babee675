/*
 * Reacts to failed engine actions while running. OnRun subscribes to the state observer's
 * FailedActionReceived and OnHalt unsubscribes, so failures arriving while halted are ignored.
 * Each failure is first announced through this class's own FailedActionReceived event, whose
 * listeners may mark it handled. After that, activate, foreground and bring-into-view failures
 * bring the window under the gaze point to the foreground, but only while IsSwitchWindowEnabled is
 * set. Click and scroll failures are only announced.
 */
using System;
using System.Linq;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Client.Foundation.States;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.ForegroundManager;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Mediation;
using Rect = System.Windows.Rect;

namespace Tobii.EyeX.Interaction.Core
{
    public class FailedActionBehavior : RunnableBase
    {
        private readonly FailedActionStateObserver _failedActionStateObserver;
        private readonly IGazeManager _gazeManager;
        private readonly IForegroundWindowManager _foregroundWindowManager;
        private readonly IWindowManager _windowManager;
        private readonly INativeWindowUtils _nativeWindowUtils;

        public bool IsSwitchWindowEnabled { get; set; }

        public event EventHandler<FailedActionBehaviorEventArgs> FailedActionReceived = (param0, param1) => { };

        public FailedActionBehavior(FailedActionStateObserver failedActionStateObserver, IGazeManager gazeManager, IForegroundWindowManager foregroundWindowManager,
            IWindowManager windowManager, INativeWindowUtils nativeWindowUtils)
        {
            _failedActionStateObserver = failedActionStateObserver;
            _gazeManager = gazeManager;
            _foregroundWindowManager = foregroundWindowManager;
            _windowManager = windowManager;
            _nativeWindowUtils = nativeWindowUtils;
        }

        private void OnActionDataReceived(object sender, FailedActionType e)
        {
            var failcationBehaviorEvent = new FailedActionBehaviorEventArgs(e);
            FailedActionReceived(this, failcationBehaviorEvent);

            // Handled is read after all listeners have run; it suppresses the window switch for
            // ActivateFailed and Foreground, but BringIntoView ignores it.
            var hasBeenHandled = failcationBehaviorEvent.Handled;

            switch (e)
            {
                case FailedActionType.ActivateFailed:
                case FailedActionType.Foreground:
                    if (!hasBeenHandled && IsSwitchWindowEnabled)
                    {
                        BringGazedWindowToForeground();
                    }
                    break;
                case FailedActionType.BringIntoView:
                    if (IsSwitchWindowEnabled)
                    {
                        BringGazedWindowToForeground();
                    }
                    break;
                case FailedActionType.LeftClick:
                case FailedActionType.RightClick:
                case FailedActionType.MiddleClick:
                case FailedActionType.Scroll:
                    break;
                default:
                    // Unlisted failure types throw, and because this runs inside the observer's
                    // event invocation, the exception propagates to the code that raised that
                    // event.
                    throw new ArgumentOutOfRangeException("No handling of argument " + e);
            }
        }

        private void BringGazedWindowToForeground()
        {
            var smallRect = new Rect();
            var gazeFilterVector3 = _gazeManager.GetSuggestedFixationPoint();

            // The cache is populated before the rectangle query below reads window infos from it.
            _windowManager.PopulateCache();
            // Candidate windows come from a 200x200 area whose top-left corner is the gaze point,
            // so the area is not centred on the gaze; the candidates are then ordered from highest
            // z to lowest.
            var rect = new Rect((System.Windows.Point)gazeFilterVector3, new System.Windows.Size(200, 200));
            var windowRectangles = _windowManager
                .GetWindowInfosWithinRectangle((Tobii.EyeX.Common.Mathematics.Rectangle)rect)
                .OrderBy(i => i.z)
                .Reverse();
            smallRect = new Rect((System.Windows.Point)gazeFilterVector3, new System.Windows.Size(5, 5));
            // Picks the first candidate in that order whose rectangle contains the 5x5 box at the
            // gaze point; for example, a gaze at (100,100) needs a window covering (100,100) to
            // (105,105).
            var windowInfo = windowRectangles.FirstOrDefault(i => i.winRect.Contains((Tobii.EyeX.Common.Mathematics.Rectangle)smallRect));

            if (windowInfo == null) return;
            // A gaze resting on the taskbar leaves the foreground window unchanged.
            if (_nativeWindowUtils.IsTaskBar(windowInfo.hwnd)) return;
            
            _foregroundWindowManager.ForegroundWindow(windowInfo.hwnd);
        }

        protected override void OnRun()
        {
            _failedActionStateObserver.FailedActionReceived += OnActionDataReceived;
        }

        protected override void OnHalt()
        {
            _failedActionStateObserver.FailedActionReceived -= OnActionDataReceived;
        }
    }

    public class FailedActionBehaviorEventArgs : EventArgs
    {
        public FailedActionType FailedActionType { get; private set; }
        /// <summary>
        /// Set only through SetHandled, so a listener can mark the event handled but can never
        /// clear that mark.
        /// </summary>
        public bool Handled { get; private set; }

        public void SetHandled()
        {
            Handled = true;
        }

        public FailedActionBehaviorEventArgs(FailedActionType failedActionType)
        {
            FailedActionType = failedActionType;
        }
    }
}
