/*
 * Tracks whether a touchpad drag is in progress and raises DragStarted, DragEnding and DragEnded
 * to subscribers. It hooks the touchpad Moved stream and the state machine's StateChanged only
 * while at least one handler is attached to any of the three events. A drag starts when a move
 * snapshot's first finger reports Drag. It ends when that flag clears or when the state machine
 * returns to PristineState. All state changes and event raising happen under one lock, and the
 * touchpad-driven paths never end a drag that another object began through StartDragging.
 */
using System;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchDragStateManager
    {
        private readonly ITouchpadEvents _touchpadEvents;
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private EventHandler _dragStarted;
        private EventHandler _dragEnding;
        private EventHandler _dragEnded;
        /// <summary>
        /// Guards the handler fields, the listening flag and the drag state, and is taken by the
        /// event accessors, both input handlers and the public start and stop methods.
        /// </summary>
        private readonly object _lock = new object();
        private bool _isDragging;
        private bool _isListening;
        /// <summary>
        /// Holds whoever started the current drag; the touchpad paths compare it with this to
        /// decide whether they may stop the drag.
        /// </summary>
        private object _dragger;

        public TouchDragStateManager(ITouchpadEvents touchpadEvents, ITouchPadStateMachine touchPadStateMachine)
        {
            _touchpadEvents = touchpadEvents;
            _touchPadStateMachine = touchPadStateMachine;
        }

        public event EventHandler DragStarted
        {
            add
            {
                lock (_lock)
                {
                    _dragStarted += value;
                    UpdateListeningState();
                }
            }

            remove
            {
                lock (_lock)
                {
                    _dragStarted -= value;
                    UpdateListeningState();
                }
            }
        }

        public event EventHandler DragEnding
        {
            add
            {
                lock (_lock)
                {
                    _dragEnding += value;
                    UpdateListeningState();
                }
            }

            remove
            {
                lock (_lock)
                {
                    _dragEnding -= value;
                    UpdateListeningState();
                }
            }
        }

        public event EventHandler DragEnded
        {
            add
            {
                lock (_lock)
                {
                    _dragEnded += value;
                    UpdateListeningState();
                }
            }

            remove
            {
                lock (_lock)
                {
                    _dragEnded -= value;
                    UpdateListeningState();
                }
            }
        }

        /// <summary>
        /// Always called with _lock held from an accessor; the _isListening flag keeps the two
        /// input handlers from being attached twice when further subscribers arrive.
        /// </summary>
        private void UpdateListeningState()
        {
            // Subscribe to touchpad when there are any interested parties, otherwise unsubscribe to avoid overhead.
            if (_dragStarted != null || _dragEnding != null || _dragEnded != null)
            {
                if (_isListening)
                {
                    return;
                }
                _isListening = true;
                _touchpadEvents.Moved += OnTouchpadData;
                _touchPadStateMachine.StateChanged += OnTouchPadStateMachineStateChanged;
            }
            else
            {
                _isListening = false;
                _touchPadStateMachine.StateChanged -= OnTouchPadStateMachineStateChanged;
                _touchpadEvents.Moved -= OnTouchpadData;
            }
        }

        private void OnTouchPadStateMachineStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            lock (_lock)
            {
                // Stop dragging only when this manager started the dragging.
                if (e.NewState is PristineState && _isDragging && _dragger == this)
                {
                    StopDragging();
                }
            }
        }

        private void OnTouchpadData(object sender, TouchpadMoveEventArgs e)
        {
            lock (_lock)
            {
                // Start dragging when a new snapshot indicates a drag event.
                if (!_isDragging && e.FirstFinger.FingerState.Drag)
                {
                    // Only the first snapshot with Drag set starts a drag, because later ones are
                    // skipped while _isDragging holds; the same snapshot cannot then stop it,
                    // since stopping needs Drag cleared.
                    StartDragging(this);
                }

                // Stop dragging when the snapshot indicates the drag event is no longer happening.
                // NOTE: If another dragger started dragging, this one must not stop dragging.
                if (_isDragging && _dragger == this && !e.FirstFinger.FingerState.Drag)
                {
                    StopDragging();
                }
            }
        }

        /// <summary>
        /// Will start dragging. Should only be used directly for unit testing.
        /// </summary>
        public virtual void StartDragging(object dragger)
        {
            // Calling this while a drag is under way replaces the dragger and raises DragStarted
            // again. Handlers run inside the lock, and Monitor is reentrant, so a handler on the
            // same thread may call back into this class.
            lock (_lock)
            {
                _dragger = dragger;
                _isDragging = true;
                _dragStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Will stop dragging. Should only be used directly for unit testing.
        /// </summary>
        public virtual void StopDragging(Action executeBeforeEnded = null)
        {
            // State is cleared before any handler runs, so DragEnding handlers already see no
            // drag, and the optional callback runs between DragEnding and DragEnded. The method
            // does not check whether a drag was active, so both events fire even when none was.
            lock (_lock)
            {
                _dragger = null;
                _isDragging = false;
                _dragEnding?.Invoke(this, EventArgs.Empty);
                executeBeforeEnded?.Invoke();
                _dragEnded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
