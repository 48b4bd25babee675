using System.ComponentModel;
using System.Threading;
using Briteza.Overlays.Core.Utils;
using Briteza.Overlays.Player.Models.IO;

namespace Briteza.Overlays.Player.Models.Scroll
{
    /// <summary>Represents the behavior of scrolling with a mouse wheel.</summary>
    internal class ContinuousScroll : DisposableBase, IContinuousScroll
    {
        /// <summary>
        /// Defines the amount each iteration scroll is performing.
        /// </summary>
        private const int ScrollAmount = 10;

        /// <summary>
        /// Defines the time in milliseconds between each scroll iteration.
        /// </summary>
        private const int ScrollDelay = 20;

        private readonly IOverlaysMouse _mouse;
        /// <summary>
        /// Guards the direction, which is written by callers and read by the worker thread.
        /// </summary>
        private readonly object _scrollDirectionLock = new();
        private readonly BackgroundWorker _scrollWorker = new();
        /// <summary>
        /// A set event means scrolling. It starts unset.
        /// </summary>
        private readonly ManualResetEventSlim _manualResetEventSlim = new(false);
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        private ScrollDirection _currentScrollDirection;

        /// <summary>Creates an instance of this class.</summary>
        /// <param name="mouse">The mouse.</param>
        public ContinuousScroll(IOverlaysMouse mouse)
        {
            _mouse = mouse;
            _scrollWorker.DoWork += Scroll;
        }

        /// <inheritdoc />
        public bool IsScrolling => _manualResetEventSlim.IsSet;

        /// <summary>Gets/sets the current scroll direction.</summary>
        private ScrollDirection CurrentScrollDirection
        {
            get
            {
                lock (_scrollDirectionLock)
                    return _currentScrollDirection;
            }
            set
            {
                lock (_scrollDirectionLock)
                    _currentScrollDirection = value;
            }
        }

        /// <inheritdoc />
        public void Start(ScrollDirection direction)
        {
            // The worker is started on the first Start and then stays alive across Stop, parked on
            // the event.
            if (!_scrollWorker.IsBusy)
                _scrollWorker.RunWorkerAsync();

            // The direction is set before the event, so the worker never wakes to the previous
            // direction.
            CurrentScrollDirection = direction;
            _manualResetEventSlim.Set();
        }

        /// <inheritdoc />
        public void Stop()
        {
            // Reset comes first so the worker parks. An iteration already under way may still
            // scroll once.
            _manualResetEventSlim.Reset();
            CurrentScrollDirection = ScrollDirection.None;
        }

        /// <summary>Checks if the scroll instance is actively scrolling in the provided direction.</summary>
        /// <param name="scrollDirection">The direction to check.</param>
        /// <returns><see langword="true"/> if actively scrolling in the provided direction, otherwise <see langword="false"/>.</returns>
        public bool IsScrollingInDirections(ScrollDirection scrollDirection) => CurrentScrollDirection == scrollDirection;

        /// <inheritdoc />
        /// <remarks>Stops any scroll operation and releases all resources.</remarks>
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (!disposeManaged)
                return;

            // Cancelling wakes a worker blocked in Wait, which then throws
            // OperationCanceledException. BackgroundWorker catches that into its result.
            _cancellationTokenSource.Cancel(false);
            _cancellationTokenSource.Dispose();
            Stop();
            _manualResetEventSlim.Dispose();
            
            if (_scrollWorker is not null)
            {
                _scrollWorker.DoWork -= Scroll;
                _scrollWorker.Dispose();
            }
        }

        private void Scroll(object sender, DoWorkEventArgs e)
        {
            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                if (!_manualResetEventSlim.IsSet)
                {
                    // Blocks without using CPU until Start or cancellation.
                    _manualResetEventSlim.Wait(_cancellationTokenSource.Token);
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                        return;
                }

                switch (CurrentScrollDirection)
                {
                    case ScrollDirection.Up:
                        // 10 every 20 ms is roughly 500 a second, less whatever time the mouse
                        // call takes.
                        _mouse.Scroll(ScrollAmount, 0);
                        break;
                    case ScrollDirection.Down:
                        _mouse.Scroll(-ScrollAmount, 0);
                        break;
                    case ScrollDirection.Left:
                        _mouse.Scroll(0, -ScrollAmount);
                        break;
                    case ScrollDirection.Right:
                        _mouse.Scroll(0, ScrollAmount);
                        break;
                }

                Thread.Sleep(ScrollDelay);
            }
        }
    }
}
