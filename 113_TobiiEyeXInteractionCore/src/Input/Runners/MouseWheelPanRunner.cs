using System;
using System.Windows.Controls;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Runners
{
    /// <summary>
    /// Pans a window with mouse-wheel steps: each Pan call scrolls by the velocity times the speed
    /// (one wheel notch is 120), each Jump by the delta. Messages are posted to the window at the
    /// cursor point, or injected as input with <see cref="MouseScrollAction.SendInput"/>. With
    /// moveToCenter the cursor is first moved to the point (and with moveCursorBack moved back on
    /// Stop).
    /// </summary>
    public class MouseWheelPanRunner : IPanRunner
    {
        private const uint WmMouseWheel = 0x020A;
        private const uint WmMouseHorizontalWheel = 0x020E;
        private const int MkControl = 0x0008;

        private readonly IMouseEmulator _mouse;
        private readonly Vector2 _gazePoint;
        private readonly MouseScrollAction _scrollAction;
        private readonly Vector2 _cursorPoint;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly int _speed;
        private readonly bool _moveToCenter;
        private readonly bool _moveCursorBack;
        private readonly bool _controlKeyModifier;
        private readonly User32Facade _user32 = new User32();

        public MouseWheelPanRunner(IMouseEmulator mouse, Vector2 gazePoint, MouseScrollAction scrollAction, Vector2 cursorPoint,
            ICursorConcealManager cursorConcealManager, ICursorPositionManager cursorPositionManager, int speed,
            bool moveToCenter = false, bool moveCursorBack = false, bool controlKeyModifier = false)
        {
            _mouse = mouse;
            _gazePoint = gazePoint;
            _scrollAction = scrollAction;
            _cursorPoint = cursorPoint;
            _cursorPositionManager = cursorPositionManager;
            _speed = speed;
            _moveToCenter = moveToCenter;
            _moveCursorBack = moveCursorBack;
            _controlKeyModifier = controlKeyModifier;
        }

        public bool IsRunning { get; private set; }

        public void Pan(Vector2 velocity, Rectangle bounds, IntPtr windowHandle)
        {
            if (!IsRunning)
            {
                IsRunning = true;
                if (_moveToCenter && _cursorPoint != Vector2.Zero)
                {
                    _cursorPositionManager.MoveTo(_cursorPoint, _moveCursorBack ? CursorPositionRestore.Set : CursorPositionRestore.Clear);
                }
            }

            Scroll((int)(velocity.X * _speed), (int)(velocity.Y * _speed), windowHandle);
        }

        public void Jump(Vector2 jumpDelta, Rectangle bounds, IntPtr windowHandle, double noNewScrollMessagesDuration)
        {
            Scroll((int)jumpDelta.X, (int)jumpDelta.Y, windowHandle);
        }

        public void Flick(Vector2 direction, Rectangle bounds, IntPtr windowHandle)
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            if (_moveToCenter && _moveCursorBack)
            {
                _cursorPositionManager.Restore();
            }
        }

        /// <summary>
        /// A positive vertical delta scrolls the content up (the wheel turned away from the user),
        /// a positive horizontal one scrolls it right.
        /// </summary>
        private void Scroll(int horizontalDelta, int verticalDelta, IntPtr windowHandle)
        {
            if (_scrollAction == MouseScrollAction.SendInput || windowHandle == IntPtr.Zero)
            {
                if (verticalDelta != 0)
                {
                    InputHelper.MouseFreeScroll(verticalDelta, Orientation.Vertical);
                }

                if (horizontalDelta != 0)
                {
                    InputHelper.MouseFreeScroll(horizontalDelta, Orientation.Horizontal);
                }

                return;
            }

            var point = _cursorPoint != Vector2.Zero ? _cursorPoint : _gazePoint;
            var lParam = new IntPtr(((int)point.Y << 16) | ((int)point.X & 0xFFFF));
            var keys = _controlKeyModifier ? MkControl : 0;
            if (verticalDelta != 0)
            {
                _user32.PostMessage(windowHandle, WmMouseWheel, new IntPtr((verticalDelta << 16) | keys), lParam);
            }

            if (horizontalDelta != 0)
            {
                _user32.PostMessage(windowHandle, WmMouseHorizontalWheel, new IntPtr((horizontalDelta << 16) | keys), lParam);
            }
        }
    }
}
