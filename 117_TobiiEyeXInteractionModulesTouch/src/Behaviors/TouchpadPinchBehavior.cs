using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// Zooms the window under the injection point (the gaze point when there is one) by a two-finger pinch: the
    /// change in distance between the two fingers becomes Ctrl + mouse-wheel messages sent to that window.
    /// </summary>
    public class TouchpadPinchBehavior : RunnableBase, ITouchpadPinchBehavior
    {
        private const uint WmMouseWheel = 0x020A;
        private const int MkControl = 0x0008;
        private readonly ITouchpadEvents _touchpadEvents;
        private readonly User32Facade _user32;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly ZoomFactorToMouseWheelConverter _converter = new ZoomFactorToMouseWheelConverter();
        private ITwoFingerBehaviorValidator _behaviorValidator;
        private double? _lastDistance;

        public TouchpadPinchBehavior(ITouchpadEvents touchpadEvents, User32Facade user32, IStatisticsRecorder statisticsRecorder)
        {
            _touchpadEvents = touchpadEvents;
            _user32 = user32;
            _statisticsRecorder = statisticsRecorder;
        }

        protected override string FeatureName => "Touchpad pinch";

        public void Init(ITwoFingerBehaviorValidator behaviorValidator)
        {
            _behaviorValidator = behaviorValidator;
        }

        protected override Task OnRun()
        {
            _lastDistance = null;
            _touchpadEvents.Moved += OnMoved;
            _statisticsRecorder.Record("touchpad.pinch.started");
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchpadEvents.Moved -= OnMoved;
            return Task.CompletedTask;
        }

        private void OnMoved(object sender, TouchpadMoveEventArgs e)
        {
            if (e.Fingers.FingerCount < 2 || _behaviorValidator == null)
            {
                return;
            }

            var distance = (e.Fingers[0].Position - e.Fingers[1].Position).Length();
            if (!_lastDistance.HasValue || _lastDistance.Value <= 0)
            {
                _lastDistance = distance;
                return;
            }

            var delta = _converter.Convert(distance / _lastDistance.Value);
            if (delta == 0)
            {
                return;
            }

            _lastDistance = distance;
            var point = _behaviorValidator.InjectionPoint;
            var wParam = new IntPtr((delta << 16) | MkControl);
            var lParam = new IntPtr((point.Y << 16) | (point.X & 0xFFFF));
            _user32.PostMessage(_behaviorValidator.WindowHandle, WmMouseWheel, wParam, lParam);
        }
    }
}
