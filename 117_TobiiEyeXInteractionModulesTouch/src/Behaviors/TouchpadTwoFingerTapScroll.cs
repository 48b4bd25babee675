using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// Swaps the driver's own two-finger tap for a right click while the state machine is away from
    /// PristineState.
    /// </summary>
    public class TouchpadTwoFingerTapScroll : RunnableBase, IAcquireTouchPad
    {
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly ICommandSender _commandSender;
        private readonly ITouchpadService _touchpad;
        private readonly IThrottledInvoker _throttledTurnOnTapAction; 

        public TouchpadTwoFingerTapScroll(ITouchPadStateMachine touchPadStateMachine, ICommandSender commandSender, ITouchpadService touchpad, IThrottledInvoker throttledTurnOnTapAction)
        {
            _touchPadStateMachine = touchPadStateMachine;
            _commandSender = commandSender;
            _touchpad = touchpad;
            _throttledTurnOnTapAction = throttledTurnOnTapAction;
        }

        private bool _acquireTouchPad;
        public event EventHandler AcquireTouchPadChanged = (a, b) => { };
        
        public bool AcquireTouchPad
        {
            get { return _acquireTouchPad; }
            private set { _acquireTouchPad = value;
                AcquireTouchPadChanged(this, null);
            }
        }

        protected override Task OnRun()
        {
            var touchpadDevice = _touchpad.Device;
            if (touchpadDevice != null)
            {
                _touchPadStateMachine.StateChanged += TouchPadStateChanged;
                _touchpad.Events.TwoFingerTapped += OnTwoFingerTapped;
                touchpadDevice.RegisterAcquirer(this);
            }
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchpad.Events.TwoFingerTapped -= OnTwoFingerTapped;
            _touchPadStateMachine.StateChanged -= TouchPadStateChanged;
            return Task.CompletedTask;
        }

        private void TouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            // Leaving PristineState cancels any pending re-enable so that the driver's tap stays
            // off during the gesture.
            if (e.OldState is PristineState)
            {
                _throttledTurnOnTapAction.Reset();
                _touchpad.Device.TurnOffOriginalTwoFingerTapAction();
            }
            else if (e.NewState is PristineState)
            {
                // The driver tap is turned back on only after 500 ms without another state change,
                // which avoids toggling it during quick gestures.
                _throttledTurnOnTapAction.Trigger(() => _touchpad.Device.TurnOnOriginalTwoFingerTapAction(), TriggerMethod.ExecuteAfterSilence, 500);
            }
        }

        /// <summary>
        /// After a tap has been handled, the original tap action is restored straight away instead
        /// of waiting for the delayed re-enable.
        /// </summary>
        private void OnTwoFingerTapped(object sender, EventArgs e)
        {
            _commandSender.SendActionCommandAsync(ActionType.MouseRightClick);
            _throttledTurnOnTapAction.Reset();
            _touchpad.Device.TurnOnOriginalTwoFingerTapAction();
        }
    }
}
