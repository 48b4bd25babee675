/*
 * Hides the mouse cursor while touchpad actions move it, and brings it back when real mouse input
 * arrives or a short timer runs out. Hiding works through a private conceal state registered with
 * the conceal manager on Start. A raw mouse hook reveals the cursor and restores the saved
 * position on any move or button press. The same hook keeps a bitmask of pressed buttons. Start
 * must run before hiding takes effect, and Stop undoes both the hook and the registration.
 */
namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad
{
    using System;
    using System.Threading;

    using Tobii.EyeX.Interaction.Core.Input.Mouse;
    using Tobii.Tech.NETCommon.Input.EventArguments;
    using Tobii.Tech.NETCommon.Input.Mouse;
    using Tobii.Tech.NETCommon.Mathematics;

    using EventSourceType = Tobii.EyeX.Interaction.Core.Input.Mouse.EventSourceType;

    public class PtpCursorManager
    {
        /// <summary>
        /// Delay after which the timer reveals the cursor and restores its position.
        /// </summary>
        private const int RevealAndRestoreCursorTimerMs = 250;
        private readonly ICursorConcealManager _concealer;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IMouse _mouseHookDevice;
        /// <summary>
        /// One-shot timer. It is created disabled and only StartRevealAndRestoreCursorTimer arms
        /// it.
        /// </summary>
        private readonly Timer _cursorRevealTimer;
        private readonly MyConcealer _concealState;
        /// <summary>
        /// Set by HideCursor and cleared by RevealCursor. It makes the timer methods and
        /// RevealCursor do nothing unless the cursor is hidden.
        /// </summary>
        private bool _needsCursorReveal = false;
        /// <summary>
        /// Bitmask of buttons that are down, built from button values 1 to 4. Any non-zero value
        /// means at least one button is pressed.
        /// </summary>
        private int _mouseButtonDownState;

        public PtpCursorManager(ICursorConcealManager concealer, 
            ICursorPositionManager cursorPositionManager, IMouseFactory mouseFactory)
        {
            _concealer = concealer;
            _cursorPositionManager = cursorPositionManager;
            // A raw event source lets the hook see physical mouse input.
            _mouseHookDevice = mouseFactory.Create(EventSourceType.Raw);

            // The callback runs on a thread-pool thread, not on the caller's thread.
            _cursorRevealTimer = new Timer(o =>
                {
                    RevealCursorAndRestorePosition();
                }, null, Timeout.Infinite, Timeout.Infinite);
            _concealState = new MyConcealer();
        }

        public Vector2? CursorCurrentPosition => _cursorPositionManager.CurrentPosition;
        public bool IsMouseButtonDown => _mouseButtonDownState != 0;

        public void Start()
        {
            SetupMouseHook();
            _concealer.Register(_concealState);
        }

        public void Stop()
        {
            TearDownMouseHook();
            _concealer.Unregister(_concealState);
        }

        /// <summary>
        /// The position is always restored. The reveal only happens if the cursor was hidden.
        /// </summary>
        public void RevealCursorAndRestorePosition()
        {
            _cursorPositionManager.Restore();
            RevealCursor();
        }

        /// <summary>
        /// This only flags the state. The cursor hides once the conceal manager sees the change,
        /// which requires Start to have registered it.
        /// </summary>
        public void HideCursor()
        {
            _concealState.ConcealMouse = true;
            _needsCursorReveal = true;
        }

        // This method does not care about the colaesed mouse state.
        public void MoveCursorTo(Vector2 position, CursorPositionRestore restore = CursorPositionRestore.Clear)
        {
            _cursorPositionManager.MoveTo(position, restore);
        }

        public void MoveCursorToAndReveal(Vector2 point, CursorPositionRestore restore)
        {
            MoveCursorTo(point, restore);
            RevealCursor();
        }

        /// <summary>
        /// Re-arming restarts the 250 ms countdown, so repeated calls push the reveal later.
        /// </summary>
        public void StartRevealAndRestoreCursorTimer()
        {
            if (_needsCursorReveal)
                _cursorRevealTimer.Change(RevealAndRestoreCursorTimerMs, Timeout.Infinite);
        }

        /// <summary>
        /// Disarms a pending reveal, but the cursor stays hidden.
        /// </summary>
        public void ResetRevealAndRestoreCursorTimer()
        {
            if (_needsCursorReveal)
                _cursorRevealTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void RevealCursor()
        {
            if (!_needsCursorReveal)
                return;

            // Stopping the timer here keeps a pending tick from revealing the cursor a second
            // time.
            _cursorRevealTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _concealState.ConcealMouse = false;
            _needsCursorReveal = false;
        }

        private void SetupMouseHook()
        {
            _mouseHookDevice.MouseDown += MouseHookDeviceOnMouseDown;
            _mouseHookDevice.MouseUp += MouseHookDeviceOnMouseUp;
            _mouseHookDevice.MouseMove += MouseHookDeviceOnMouseMove;
            _mouseHookDevice.Register();
            // Cleared on each setup so that button state from an earlier session does not carry
            // over.
            _mouseButtonDownState = 0;
        }

        private void TearDownMouseHook()
        {
            _mouseHookDevice.MouseDown -= MouseHookDeviceOnMouseDown;
            _mouseHookDevice.MouseUp -= MouseHookDeviceOnMouseUp;
            _mouseHookDevice.MouseMove -= MouseHookDeviceOnMouseMove;
            _mouseHookDevice.Unregister();
        }

        private void MouseHookDeviceOnMouseMove(object sender, MouseMoveEventArgs e)
        {
            RevealCursorAndRestorePosition();
        }

        private void MouseHookDeviceOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            RevealCursorAndRestorePosition();
            int button = (int)e.Data.Button;
            // Values outside 1 to 4 are ignored. For example, button value 2 sets bit 2, so
            // IsMouseButtonDown turns true until a matching MouseUp clears it.
            if (button > 0 && button < 5)
            {
                _mouseButtonDownState |= button;
            }
        }

        private void MouseHookDeviceOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release only clears bits. Unlike a press, it does not reveal the cursor.
            int button = (int)e.Data.Button;
            if (button > 0 && button < 5)
            {
                _mouseButtonDownState &= ~button;
            }
        }

        /// <summary>
        /// Conceal state registered with the conceal manager. It raises ConcealMouseChanged only
        /// when the value actually changes, so repeated HideCursor calls do not notify again.
        /// </summary>
        private class MyConcealer : IConcealMouse
        {
            private bool _concealMouse;

            public event EventHandler ConcealMouseChanged;

            public bool ConcealMouse
            {
                get => _concealMouse;
                set
                {
                    if (_concealMouse != value)
                    {
                        _concealMouse = value;
                        OnConcealMouseChanged(EventArgs.Empty);
                    }
                }
            }

            public string Name => "My concealer";

            protected virtual void OnConcealMouseChanged(EventArgs e)
            {
                ConcealMouseChanged?.Invoke(this, e);
            }
        }
    }
}
