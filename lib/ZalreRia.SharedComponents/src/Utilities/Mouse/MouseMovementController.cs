namespace ZalreRia.SharedComponents.Utilities.Mouse
{
    using System;
    using System.Windows.Threading;
    using Extensions;

    /// <summary>
    /// Reports movement of the physical mouse from a low-level mouse hook: a move that is not
    /// injected starts it, and it ends once the mouse has been still for <see cref="MovementTimeout"/>.
    /// </summary>
    public sealed class MouseMovementController : DisposableBase
    {
        private static readonly TimeSpan MovementTimeout = TimeSpan.FromMilliseconds(500);

        private readonly LowLevelMouseHook _hook;
        private readonly DispatcherTimer _movementTimer;
        private bool _isMoving;

        public MouseMovementController(LowLevelMouseHook hook)
        {
            _hook = hook;
            _movementTimer = new DispatcherTimer(MovementTimeout, DispatcherPriority.Normal, OnMovementTimeout, Dispatcher.CurrentDispatcher) { IsEnabled = false };
            _hook.MouseMoved += OnMouseMoved;
        }

        public event EventHandler<MouseMovementEventArgs> MouseMovementChanged;

        protected override void Dispose(bool disposeManaged)
        {
            _movementTimer.Stop();
            _hook.MouseMoved -= OnMouseMoved;
        }

        private void OnMouseMoved(object sender, LowLevelMouseEventArgs e)
        {
            if (e.IsInjected)
            {
                return;
            }

            _movementTimer.Stop();
            _movementTimer.Start();
            SetMoving(true);
        }

        private void OnMovementTimeout(object sender, System.EventArgs e)
        {
            _movementTimer.Stop();
            SetMoving(false);
        }

        private void SetMoving(bool isMoving)
        {
            if (_isMoving == isMoving)
            {
                return;
            }

            _isMoving = isMoving;
            MouseMovementChanged.Raise(this, new MouseMovementEventArgs(isMoving));
        }
    }
}
