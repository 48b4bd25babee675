using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class TouchPadScrollBehavior : RunnableBase
    {
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly ICommandSender _commandSender;
        private readonly IThrottledInvoker _scrollThrottle;
        private TwoFingerDownState _twoFingerDownState;

        public TouchPadScrollBehavior(ITouchPadStateMachine touchPadStateMachine, ICommandSender commandSender, IThrottledInvoker scrollThrottle)
        {
            _touchPadStateMachine = touchPadStateMachine;
            _commandSender = commandSender;
            _scrollThrottle = scrollThrottle;
        }

        protected override Task OnRun()
        {
            _touchPadStateMachine.StateChanged += TouchPadStateChanged;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchPadStateMachine.StateChanged -= TouchPadStateChanged;
            return Task.CompletedTask;
        }

        private void TouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            // Panning begins only after the fingers have rested for 201 ms; a state change sooner
            // than that cancels it through Reset.
            if (e.NewState is TwoFingerDownState)
            {
                _twoFingerDownState = (TwoFingerDownState)e.NewState;
                _twoFingerDownState.Tapped += OnTapped;
                _scrollThrottle.Trigger(StartPanning, TriggerMethod.ExecuteAfterSilence, 201);
            }
            else if (e.OldState is TwoFingerDownState)
            {
                _scrollThrottle.Reset();

                // MouseStopPan is sent only when a TwoFingerDownState was recorded on entry, which
                // keeps start and stop balanced.
                if (_twoFingerDownState != null)
                {
                    _twoFingerDownState.Tapped -= OnTapped;
                    _twoFingerDownState = null;

                    _commandSender.SendActionCommandAsync(ActionType.MouseStopPan);
                }
            }
        }

        private void StartPanning()
        {
            _commandSender.SendActionCommandAsync(ActionType.MouseStartPan);
        }

        private void OnTapped(object sender, EventArgs e)
        {
            _commandSender.SendActionCommandAsync(ActionType.MouseRightClick);
        }
    }
}
