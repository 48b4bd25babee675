/*
 * Drives the app switcher from touchpad gestures through a state object (Closed, Opening, Open,
 * StayOpen, Closing). Each touchpad move or gesture-state change replaces that object with the
 * state it returns. Two flags are exposed to other services: AcquireTouchPad, set on reaching
 * StayOpen and cleared when the switcher-closed event arrives, and ConcealMouse, true while in
 * Open or StayOpen. Each flag raises its changed event only on a real change. Each run resets to
 * Closed, touchpad events are hooked only if a device exists, and a lock serializes transitions.
 */
#region

using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.AppSwitcher.Events;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

#endregion

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class AppSwitcherTouchPad :
        RunnableBase,
        IAcquireTouchPad,
        IKnowIfRunning,
        IConcealMouse,
        IHandle<AppSwitcherClosedEvent>
    {
        public AppSwitcherTouchPad(
            ITouchPadStateMachine touchPadStateMachine,
            AppSwitcherModule appSwitcherModule,
            ITouchpadService touchpad,
            IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory,
            ICursorConcealManager cursorConcealManager,
            IEventAggregator eventAggregator)
        {
            _touchPadStateMachine = touchPadStateMachine;
            _appSwitcherModule = appSwitcherModule;
            _touchpad = touchpad;
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
            cursorConcealManager.Register(this);
            eventAggregator.Subscribe(this);
        }


        /// <summary>
        /// Empty default handlers let the setters raise events without null checks.
        /// </summary>
        public event EventHandler AcquireTouchPadChanged = (e, s) => { };
        public event EventHandler ConcealMouseChanged = (e, s) => { };


        public bool AcquireTouchPad
        {
            get { return _acquireTouchpad; }
            set
            {
                // Ignoring unchanged values keeps listeners from being notified repeatedly.
                if (value == _acquireTouchpad)
                {
                    return;
                }
                _acquireTouchpad = value;
                AcquireTouchPadChanged(this, null);
            }
        }

        public bool ConcealMouse
        {
            // The mouse is hidden only while the switcher is visibly open, not while it is fading
            // in or out.
            get { return CurrentState is OpenState || CurrentState is StayOpenState; }
        }

        private IAppSwitcherTouchpadState CurrentState
        {
            get { return _currentState; }
            // A state change notifies conceal listeners, since ConcealMouse is derived from the
            // current state.
            set
            {
                if (_currentState == value)
                {
                    return;
                }

                _currentState = value;
                ConcealMouseChanged(this, null);
            }
        }

        public void Handle(AppSwitcherClosedEvent message)
        {
            // The closed event can arrive on a different thread from touchpad callbacks, so it
            // takes the same lock.
            lock (_lock)
            {
                AcquireTouchPad = false;

                // Skipping this matters because constructing a ClosedState calls Close on the
                // module again.
                if (CurrentState is ClosedState)
                {
                    return;
                }

                CurrentState = _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }
        }

        protected override void OnRun()
        {
            lock (_lock)
            {
                // Each run starts closed; building ClosedState also closes the switcher.
                CurrentState = _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }

            // Without a device, nothing is hooked and the component stays in ClosedState; OnHalt's
            // unsubscriptions are then harmless.
            if (_touchpad.Device != null)
            {
                _touchpad.Device.RegisterAcquirer(this);
                _touchPadStateMachine.StateChanged += OnTouchPadStateChanged;
                _touchpad.Events.Moved += OnTouchpadMoved;
                _touchpad.Events.Tapped += OnTouchpadTapped;
            }
        }

        protected override void OnHalt()
        {
            _touchpad.Events.Tapped -= OnTouchpadTapped;
            _touchpad.Events.Moved -= OnTouchpadMoved;
            _touchPadStateMachine.StateChanged -= OnTouchPadStateChanged;
        }

        private void OnTouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            lock (_lock)
            {
                CurrentState = CurrentState.OnTouchPadStateChanged(e);

                // Once StayOpen is reached, the touchpad stays acquired until an
                // AppSwitcherClosedEvent clears it.
                if (CurrentState is StayOpenState)
                {
                    AcquireTouchPad = true;
                }
            }
        }

        private void OnTouchpadMoved(object sender, TouchpadMoveEventArgs e)
        {
            lock (_lock)
            {
                CurrentState = CurrentState.OnTouchpadMoved(e);
            }
        }

        private void OnTouchpadTapped(object sender, EventArgs eventArgs)
        {
            // Only in StayOpenState does a tap activate the selection; other states ignore taps.
            if (CurrentState is StayOpenState)
            {
                _appSwitcherModule.Activate();
            }
        }

        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly AppSwitcherModule _appSwitcherModule;
        private readonly ITouchpadService _touchpad;
        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;

        private bool _acquireTouchpad;
        private IAppSwitcherTouchpadState _currentState;
        private readonly object _lock = new object();
    }
}
