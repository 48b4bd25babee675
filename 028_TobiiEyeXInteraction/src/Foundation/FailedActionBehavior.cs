/*
 * Listens, while running, for failed-action state changes and may bring the window under the
 * user's gaze to the foreground. OnRun attaches the handler and OnHalt detaches it. For each valid
 * value, the handler raises FailedActionReceived on a thread-pool task and then reads whether a
 * subscriber marked it handled. The failure type and IsSwitchWindowEnabled decide whether
 * BringGazedWindowToForeground runs. That method takes the suggested fixation point and refreshes
 * the window cache. It then picks the highest-z window near the gaze and foregrounds it unless it
 * is the taskbar.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.ForegroundManager;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Mediation;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class FailedActionBehavior : RunnableBase
    {
        private readonly FailedActionStateObserver _failedActionStateObserver;
        private readonly IGazeManager _gazeManager;
        private readonly IForegroundWindowManager _foregroundWindowManager;
        private readonly IWindowManager _windowManager;
        private readonly INativeWindowUtils _nativeWindowUtils;
        private readonly EyeTrackingScreenManager _screenProvider;

        /// <summary>
        /// Starts with an empty delegate so the event can be invoked without a null check even when
        /// nobody subscribed.
        /// </summary>
        public event EventHandler<FailedActionBehaviorEventArgs> FailedActionReceived = (a, b) => { };

        /// <summary>
        /// Gates every window switch: when false, no failure type brings a window forward.
        /// </summary>
        public bool IsSwitchWindowEnabled { get; set; }

        public FailedActionBehavior(FailedActionStateObserver failedActionStateObserver,
            IGazeManager gazeManager,
            IForegroundWindowManager foregroundWindowManager,
            IWindowManager windowManager,
            INativeWindowUtils nativeWindowUtils,
            EyeTrackingScreenManager screenProvider)
        {
            _failedActionStateObserver = failedActionStateObserver;
            _gazeManager = gazeManager;
            _foregroundWindowManager = foregroundWindowManager;
            _windowManager = windowManager;
            _nativeWindowUtils = nativeWindowUtils;
            _screenProvider = screenProvider;
        }

        private async void OnActionDataReceived(object sender, EngineStateValue<FailedActionType> engineStateValue)
        {
            if (!engineStateValue.IsValid)
                return;

            var args = new FailedActionBehaviorEventArgs(engineStateValue.Value);

            // Subscribers run on the thread pool and Handled is read only after they all return,
            // so a subscriber must call SetHandled before its handler returns to affect the switch
            // below.
            await Task.Run(() => FailedActionReceived(this, args));

            var handled = args.Handled;

            switch (args.FailedActionType)
            {
                // For OutOfBounds and Undefined, a subscriber that called SetHandled suppresses
                // the window switch.
                case FailedActionType.OutOfBounds:
                case FailedActionType.Undefined:
                    {
                        if (!handled && IsSwitchWindowEnabled)
                            BringGazedWindowToForeground();

                        break;
                    }
                // OutOfSlackZone ignores Handled and switches whenever IsSwitchWindowEnabled is
                // true.
                case FailedActionType.OutOfSlackZone:
                    {
                        if (IsSwitchWindowEnabled)
                            BringGazedWindowToForeground();

                        break;
                    }
                // Any failure type not listed in this switch throws instead of being silently
                // ignored.
                default:
                    throw new ArgumentOutOfRangeException("No handling of argument " + args.FailedActionType);
                case FailedActionType.WindowFocusMismatch:
                case FailedActionType.RemoteWindowFocusMismatch:
                case FailedActionType.LowConfidence:
                case FailedActionType.InvalidScaleTransform:
                    return;
            }
        }

        private void BringGazedWindowToForeground()
        {
            var gazePoint = _gazeManager.GetSuggestedFixationPoint();

            // Gaze points outside the tracked screen end the attempt before any window lookup.
            if (!_screenProvider.IsGazeOnScreen(gazePoint.ToOldVector2()))
                return;

            _windowManager.PopulateCache();

            IntPtr hiddenActaveWindow;
            // The rectangle starts at the gaze point and extends 200 right and down rather than
            // being centred. For example, gaze (500,300) gives the area (500,300)–(700,500).
            var rectAroundGaze = new System.Windows.Rect((System.Windows.Point)gazePoint, new System.Windows.Size(200, 200));
            var windowsAroundGaze = _windowManager
                .GetWindowInfosWithinRectangle((Rectangle)rectAroundGaze, out hiddenActaveWindow)
                .OrderBy(i => i.z).Reverse();

            // The chosen window must fully contain this 2×2 box at the gaze and intersect the
            // tracked screen's device bounds.
            var originalPoint = new System.Windows.Rect((System.Windows.Point)gazePoint, new System.Windows.Size(2, 2));
            var targetWindow = windowsAroundGaze.FirstOrDefault(i => _screenProvider.TrackedScreen.DeviceBounds.IntersectsWith(i.winRect) && i.winRect.Contains((Rectangle)originalPoint));

            if (targetWindow == null)
                return;

            // A taskbar under the gaze is never foregrounded.
            if (_nativeWindowUtils.IsTaskBar(targetWindow.hwnd))
                return;

            _foregroundWindowManager.ForegroundWindow(targetWindow.hwnd);
        }

        protected override void OnRun()
        {
            _failedActionStateObserver.Changed += OnActionDataReceived;
        }

        protected override void OnHalt()
        {
            _failedActionStateObserver.Changed -= OnActionDataReceived;
        }
    }
}
