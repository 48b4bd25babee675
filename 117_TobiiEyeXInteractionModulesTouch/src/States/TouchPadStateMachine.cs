/*
 * Drives the touchpad states. Each Update feeds finger data to the current state. When a different
 * instance comes back, the machine swaps it in, logs and records it, raises StateChanged and
 * releases the old state to the factory. Every Update also hands Reset and 200 to a throttled
 * invoker on the calling thread's dispatcher. Reset moves to pristine unless already there.
 */
using System;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.States
{
	public class TouchPadStateMachine : ITouchPadStateMachine
	{
		private readonly ITouchPadStateFactory _touchPadStateFactory;
		private readonly IThrottledDispatcherInvoker _resetToPristineTimer;

		/// <summary>
		/// Subscribing or unsubscribing through the interface also raises HasSubscribersChanged, so
		/// listeners can re-read HasSubscribers.
		/// </summary>
		event EventHandler<TouchPadStateChangedEventArgs> ITouchPadStateMachine.StateChanged
		{
			add { StateChanged += value; HasSubscribersChanged(this, EventArgs.Empty); }
			remove { StateChanged -= value; HasSubscribersChanged(this, EventArgs.Empty); }
		}

		public TouchPadStateBase State { get; private set; }

		private event EventHandler<TouchPadStateChangedEventArgs> StateChanged;
		internal event EventHandler HasSubscribersChanged = delegate { };

		internal bool HasSubscribers { get { return (StateChanged != null); } }

		public TouchPadStateMachine(ITouchPadStateFactory touchPadStateFactory, IThrottledDispatcherInvoker resetToPristineTimer)
		{
			_touchPadStateFactory = touchPadStateFactory;
			_resetToPristineTimer = resetToPristineTimer;
			// The machine starts in pristine, so every gesture begins from an idle pad.
			State = touchPadStateFactory.Create<PristineState>();
		}

		internal void Update(FingerGroup fingers)
		{
			// The invoker is rebound to whichever thread calls Update, before the state runs.
			_resetToPristineTimer.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			_resetToPristineTimer.Trigger(Reset, 200);

			var newState = State.Update(fingers);
			// States return this to stay, so identity decides; a fresh instance of the same type
			// still counts as a change.
			if (!ReferenceEquals(newState, State))
			{
				// State has changed
				ChangeState(newState, fingers.FirstFinger.Timestamp);
			}
		}

		private void ChangeState(TouchPadStateBase newState, double timestamp)
		{
			var oldState = State;
			State = newState;

			this.LogDebug(string.Format("Transitioned from {0} to {1}", oldState.GetType().Name, newState.GetType().Name));

			// Record event
			EventRecorder.Record("touchpad.synaptics.state", newState.GetType().Name);

			var eventArgs = new TouchPadStateChangedEventArgs(oldState, newState, timestamp);
			StateChanged?.Invoke(this, eventArgs);

			// Release the old state after sending out its last state change
			_touchPadStateFactory.Release(oldState);
		}

		private void Reset()
		{
			if (State is PristineState)
			{
				return;
			}
			this.LogInfo("Reset touchpad state machine due to idle timeout");
			// Timestamp 0 marks a reset rather than a finger sample.
			ChangeState(_touchPadStateFactory.Create<PristineState>(), 0);
		}
	}
}
