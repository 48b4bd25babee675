using System;

// ReSharper disable once CheckNamespace, part of the base
namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    public sealed class Player
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="configuration">The configuration for the player.</param>
        public Player(LedControlConfiguration configuration) : this(() => LedControl.Create(configuration))
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
        }

        internal Player(Func<ILedControl> ledControlFactory)
        {
            _ledControlFactory = ledControlFactory;
            _lock = new object();
            _state = PlayerState.Stopped;
        }
        /// <summary>
        ///     Plays the specified animation.
        /// </summary>
        /// <param name="animation">The animation.</param>
        /// <returns>
        ///     <see langword="true"/> if animation played, else <see langword="false"/>.
        /// </returns>
        /// <exception cref="LedControl.LedControlException">The underlying has been disposed</exception>
        /// <exception cref="System.TypeInitializationException">Init was not called prior to calling this method, and implicit initialization failed</exception>
        public bool Play(IAnimatable animation)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            lock (_lock)
            {
                // Any current animation is stopped but the control is kept, so back-to-back plays
                // reuse device access.
                Stop(false);

                if (_control == null)
                {
                    _control = _ledControlFactory();
                    _control.AccessAquired += ControlOnAccessAquired;
                    _control.AccessLost += ControlOnAccessLost;
                }

                // If access is not granted, the call returns false without playing; the control is
                // kept for the next attempt.
                if (!_control.HasAccess())
                {
                    return false;
                }

                _animation = animation;

                var ledAnimation = _animation as ILedAnimation;
                // If initialization fails, the control is released and the method reports that
                // nothing played.
                if (ledAnimation != null && !ledAnimation.Initialize(_control))
                {
                    Stop(true);
                    return false;
                }

                AttachEventHandlers(_animation);
                _state = PlayerState.Playing;
            }

            // Play and the event are invoked outside the lock so that a finish raised
            // synchronously can take the lock in its handler.
            animation.Play();
            FirePlayerStateChanged(PlayerState.Playing);
            return true;
        }

        /// <summary>
        ///     Stops the player.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_state != PlayerState.Playing)
                {
                    return;
                }

                // An explicit stop always releases the device control.
                Stop(true);
            }

            FirePlayerStateChanged(PlayerState.Stopped);
        }

        /// <summary>
        ///     Gets the state of the player.
        /// </summary>
        public PlayerState State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        /// <summary>
        ///     Stops the player with optional control resource disposal
        /// </summary>
        /// <param name="discardControl">if set to <see langword="true" /> control resources are discarded.</param>
        private void Stop(bool discardControl)
        {
            // Handlers are detached before Stop so the animation's own stop does not re-enter the
            // player.
            if (_animation != null)
            {
                DetachEventHandlers(_animation);
                _animation.Stop();
            }

            if (discardControl && _control != null)
            {
                _control.AccessAquired -= ControlOnAccessAquired;
                _control.AccessLost -= ControlOnAccessLost;

                (_control as IDisposable)?.Dispose();
                _control = null;
            }

            _state = PlayerState.Stopped;
        }

        private readonly Func<ILedControl> _ledControlFactory;
        private ILedControl _control;
        private IAnimatable _animation;
        private readonly object _lock;
        private PlayerState _state;

        private void ControlOnAccessLost(object sender, EventArgs eventArgs)
        {
        }

        private void ControlOnAccessAquired(object sender, EventArgs eventArgs)
        {
        }

        private void AttachEventHandlers(IAnimatable animation)
        {
            animation.AnimationFinished += AnimationOnAnimationFinished;
        }

        private void DetachEventHandlers(IAnimatable animation)
        {
            animation.AnimationFinished -= AnimationOnAnimationFinished;
        }

        private void AnimationOnAnimationFinished(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                // A finished animation releases the device, just as an explicit Stop does.
                Stop(true);
            }

            FirePlayerStateChanged(PlayerState.Stopped);
        }

        /// <summary>
        ///     Occurs when there is a change of state in the player.
        /// </summary>
        public event EventHandler<PlayerEventArgs> PlayerStateChanged;

        /// <summary>
        ///     Invokes the <see cref="PlayerStateChanged"/> on state changes.
        /// </summary>
        /// <param name="state">The player state to invoke.</param>
        private void FirePlayerStateChanged(PlayerState state)
        {
            PlayerStateChanged?.Invoke(this, new PlayerEventArgs(state));
        }

        /// <summary>
        ///     Occurs when the player state changes.
        /// </summary>
        public class PlayerEventArgs : EventArgs
        {
            /// <summary>
            ///     Initializes a new instance of the <see cref="PlayerEventArgs"/> class.
            /// </summary>
            /// <param name="state">The state.</param>
            internal PlayerEventArgs(PlayerState state)
            {
                State = state;
            }

            /// <summary>
            ///     Gets the state.
            /// </summary>
            public PlayerState State { get; }
        }

        /// <summary>
        ///     Behaviour of the player
        /// </summary>
        public enum PlayerState
        {
            Stopped,
            Playing,
        }
    }
}
