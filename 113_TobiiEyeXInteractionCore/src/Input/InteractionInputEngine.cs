/*
 * Adapts an inner `InputEngine` so that only input-history notifications pass through. The inner
 * engine is built over a mouse that reads raw events. Its `InputHistoryUpdated` events are
 * re-raised with this object as the sender. The inner engine is enabled when a subscriber is added
 * and disabled when the last one is removed. Every other `IInputEngine` member throws
 * `NotSupportedException`. After `Dispose`, any attempt to subscribe or unsubscribe throws
 * `ObjectDisposedException`.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Gamepad;
using Tobii.Tech.NETCommon.Input.Joystick;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Interaction.Core.Input.Raw;

namespace Tobii.EyeX.Interaction.Core.Input
{
    /// <summary>
    ///     Implementation of InputEngine that uses IRawInput implementation
    ///     for reading input data from underlying OS and IRawInputParser
    ///     implementation for creating input history in SequenceDetector.
    ///
    ///     It emulates a part of BackParsingEngine functionality but is much
    ///     more low-level and does not check hotkeys acquisition-wise.
    /// </summary>
    public class InteractionInputEngine : IInputEngine
    {
        /// <summary>
        /// This is the backing delegate for the public event. It is changed only under
        /// `_subscriptionLock`, but it is read without the lock when forwarding.
        /// </summary>
        private event EventHandler<InputHistoryEventArgs> _inputHistoryUpdatedEvent;


        private readonly InputEngine _inputEngine;

        /// <summary>
        /// Serialises add and remove so that changing the delegate and setting `Enabled` happen as
        /// one step. Without it, an add racing the last remove could leave the inner engine
        /// disabled while a subscriber exists.
        /// </summary>
        private readonly object _subscriptionLock = new object();

        public InteractionInputEngine(
            IMouseFactory mouseFactory,
            IKeyboard keyboard,
            IJoystick joystick,
            IGamepad gamepad,
            Tech.NETCommon.Input.IInputRequests requests,
            IIgnoreInjectedKeysStrategy ignoreInjectedKeysStrategy) {

            // The mouse is requested with `EventSourceType.Raw`. All the other inputs are passed
            // to the inner engine as given.
            _inputEngine = new InputEngine( mouseFactory.Create(EventSourceType.Raw), keyboard, joystick, gamepad, requests, ignoreInjectedKeysStrategy);

            // The inner event is subscribed once, here, and forwarding is handled by
            // `InputEngineOnInputHistoryUpdated`. Enabling is controlled separately by the public
            // event's accessors.
            _inputEngine.InputHistoryUpdated += InputEngineOnInputHistoryUpdated;
        }


        public event EventHandler<InputHistoryEventArgs> InputHistoryUpdated
        {
            add
            {
                // The disposed check runs before the lock is taken, so a disposed engine rejects
                // the call without contending for it.
                if (_inputEngine.IsDisposed)
                {
                    throw new ObjectDisposedException(typeof(InteractionInputEngine).Name);
                }

                lock (_subscriptionLock)
                {
                    _inputHistoryUpdatedEvent += value;
                    // `Enabled` is set to true on every add, even when the engine is already
                    // running.
                    _inputEngine.Enabled = true;
                }
            }
            remove
            {

                if (_inputEngine.IsDisposed) {
                    throw new ObjectDisposedException(typeof(InteractionInputEngine).Name);
                }

                lock (_subscriptionLock) {
                    _inputHistoryUpdatedEvent -= value;
                    // The delegate becomes null only once the last handler is gone. Removing a
                    // handler that was never added leaves the delegate, and the enabled state,
                    // unchanged.
                    if (_inputHistoryUpdatedEvent == null)
                    {
                        _inputEngine.Enabled = false;
                    }
                }

            }
        }

        public event EventHandler<MouseMoveEventArgs> NewMouseMove
        {
            // Mouse movement is not offered here; callers get it from an `IMouse` created by
            // `IMouseFactory`.
            add => throw new NotSupportedException("This implementation of InputEngine doesn't support MouseMove. Use IMouseFactory and IMouse interface");
            remove => throw new NotSupportedException();
        }


        /// <summary>
        /// Enabling is driven only by `InputHistoryUpdated` subscriptions, so neither reading nor
        /// writing this property is allowed.
        /// </summary>
        public bool Enabled
        {
            get => throw new NotSupportedException("This implementation of InputEngine requires only InputHistoryUpdated subscription");
            set => throw new NotSupportedException();
        }

        public void Dispose() {

            _inputEngine.Dispose();
        }

        public void SetRootInputAcquisitionProfile(Tech.NETCommon.Input.IInputAcquisitionProfile newRootProfile) {
            throw new NotSupportedException();
        }

        private void InputEngineOnInputHistoryUpdated(object sender, InputHistoryEventArgs inputHistoryEventArgs) {
            // The null-conditional call makes a concurrent removal of the last handler harmless.
            // The inner engine's sender is replaced with this adapter.
            _inputHistoryUpdatedEvent?.Invoke(this, inputHistoryEventArgs);
        }
    }
}
