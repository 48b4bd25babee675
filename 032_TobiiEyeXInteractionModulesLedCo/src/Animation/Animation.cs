using System;
using System.Threading;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Base class for animations
    /// </summary>
    public abstract class Animation : IAnimation, IAnimatable, IDisposable
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Animation"/> class with the default frequency (<see cref="DefaultTargetFrameRate" />).
        /// </summary>
        protected Animation() : this(DefaultTargetFrameRate)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Animation" /> class specifying desired update-frequency.
        /// </summary>
        /// <param name="targetFrameRate">Update-frequency in hertz. Must be value greater than zero!</param>
        protected Animation(double targetFrameRate) : this(targetFrameRate, new AnimationTimer())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Animation" /> class specifying desired update-frequency and timing mechanism.
        /// </summary>
        /// <param name="tickProvider">The tick provider (strategy) to be used for updating animation.</param>
        internal Animation(ITickProvider tickProvider) : this(DefaultTargetFrameRate, tickProvider)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Animation" /> class specifying desired update-frequency and timing mechanism.
        /// </summary>
        /// <param name="targetFrameRate">The desired update-frequency in hertz. Must e a value &gt; 0</param>
        /// <param name="tickProvider">The tick provider (strategy) to be used for updating animation.</param>
        /// <seealso cref="AnimationTimer"/>
        // ReSharper disable once MemberCanBeProtected.Global, meant to be extended!
        internal Animation(double targetFrameRate, ITickProvider tickProvider)
        {
            // Zero or negative rates are rejected because the timer period is computed as 1000
            // divided by this value.
            if (targetFrameRate <= 0)
            {
                throw new ArgumentException("targetFrameRate must be positive");
            }

            // The frame rate is fixed for the lifetime of the instance; it is reused every time
            // the tick provider is restarted.
            _targetFrameRate = targetFrameRate;
            _tickProvider = tickProvider;
            Rate = DefaultRate;
            State = AnimationState.Stopped;
            CurrentRate = 0;
        }

        #endregion Constructors

        #region Animation state transitions

        /// <summary>
        ///     Jumps to the specified time of the animation
        /// </summary>
        public void JumpTo(TimeSpan time)
        {
            ThrowIfEmbedded<AnimationStateException>();
            JumpToTime(this, time, ShouldSyncOnJump);
        }

        /// <summary>
        ///     Play animation until it finishes
        /// </summary>
        public void Play()
        {
            ThrowIfEmbedded<AnimationStateException>();

            // A zero or negative total duration is rejected, except for the infinite marker that
            // Repeat == Indefinite produces.
            if (TotalDuration.CompareTo(TimeSpan.Zero) <= 0 && TotalDuration != Timeout.InfiniteTimeSpan)
            {
                throw new AnimationStateException("Cannot play animation with a duration of zero");
            }

            // Play while already Playing does nothing, so repeated calls never restart the timer
            // or reset progress.
            switch (State)
            {
                case AnimationState.Paused:
                    Resume();
                    break;

                case AnimationState.Stopped:
                    PlayFromStart();
                    break;

                default:
                    // in all other cases: do nothing
                    break;
            }
        }

        /// <summary>
        ///     Plays the animation from time (0..Duration)
        /// </summary>
        public void PlayFrom(TimeSpan duration)
        {
            // Checked here as well so an embedded animation throws before JumpTo is attempted.
            if (HasParent)
            {
                throw new AnimationStateException("Cannot play an animation that is embedded into another animation");
            }

            Play();
            JumpTo(duration);
        }

        /// <summary>
        /// Resume keeps CurrentTime and _remaining, so a paused animation continues where it
        /// stopped and keeps its remaining repeat count.
        /// </summary>
        private void Resume()
        {
            State = AnimationState.Playing;
            CurrentRate = Rate;
            // The tick provider's Start returns false if it is already running, so calling this
            // while Rate is zero resumes the same timer.
            _tickProvider.Start(_targetFrameRate, Tick);
        }

        /// <summary>
        ///     Plays animation from the start.
        /// </summary>
        public void PlayFromStart()
        {
            ThrowIfEmbedded<AnimationStateException>();

            State = AnimationState.Playing;
            CurrentRate = Rate;
            // _remaining counts full passes including the first one. For example, Repeat 2 gives 3
            // passes and Indefinite stays -1.
            _remaining = Repeat == Indefinite ? Indefinite : Repeat + 1;

            // State is set to Playing before the jump so that ShouldSyncOnJump is true and the
            // start value is written to the target.
            JumpTo(TimeSpan.Zero);
            // A single timer is shared with any embedded children through Parent, so only the root
            // animation starts it.
            _tickProvider.Start(_targetFrameRate, Tick);
        }

        /// <summary>
        ///     Pauses the animation
        /// </summary>
        public void Pause()
        {
            // Pause leaves the timer running. With CurrentRate at 0, each tick adds zero elapsed
            // time, so the position stays put.
            ThrowIfEmbedded<AnimationStateException>();

            if (State != AnimationState.Playing)
            {
                return;
            }

            CurrentRate = 0.0;
            State = AnimationState.Paused;
        }

        /// <summary>
        ///     Stops the animation
        /// </summary>
        public void Stop()
        {
            ThrowIfEmbedded<AnimationStateException>();

            if (State == AnimationState.Stopped)
            {
                return;
            }

            // The timer is stopped before the state changes so no tick can run after the animation
            // is reported as Stopped.
            _tickProvider.Stop();
            State = AnimationState.Stopped;
            CurrentTime = TimeSpan.Zero;
            CurrentRate = 0.0;
            // State is already Stopped here, so ShouldSyncOnJump is false and the target keeps its
            // last written value.
            JumpTo(TimeSpan.Zero);
        }

        #endregion Animation state transitions

        #region Dispose pattern

        /// <summary>
        ///     Releases any resources
        /// </summary>
        public virtual void Dispose()
        {
            // An embedded child shares its parent's tick provider, so it must be released through
            // the parent, which clears Parent first.
            ThrowIfEmbedded<AnimationStateException>();
            AnimationFinished = null;
            StateChanged = null;
            CurrentTimeChanged = null;
            // After Dispose, _tickProvider is null, and later calls to Play or Stop would
            // dereference it.
            _tickProvider?.Dispose();
            _tickProvider = null;
        }

        #endregion Dispose pattern

        #region Events + Event invocation (Protected)

        /// <summary>
        ///     Occurs when the animation finishes
        /// </summary>
        public event EventHandler<EventArgs> AnimationFinished;

        /// <summary>
        ///     Occurs when the <see cref="CurrentTime"/> property has changed
        /// </summary>
        public event EventHandler<EventArgs> CurrentTimeChanged;

        /// <summary>
        ///     Occurs when the <see cref="State"/> property has changed
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        ///     Triggers <see cref="AnimationFinished"/>
        /// </summary>
        protected void FireAnimationFinished()
        {
            OnAnimationFinished();
        }

        /// <summary>
        ///     Actually invokes the <see cref="AnimationFinished"/> event. Virtual method so sub-classes may override for closer control
        /// </summary>
        protected virtual void OnAnimationFinished()
        {
            AnimationFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///     Triggers <see cref="StateChanged"/>
        /// </summary>
        protected void FireAnimationStateChanged()
        {
            OnAnimationStateChanged(EventArgs.Empty);
        }

        /// <summary>
        ///    Actually invokes the <see cref="StateChanged"/> event. Virtual method so sub-classes may override for closer control
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnAnimationStateChanged(EventArgs args)
        {
            StateChanged?.Invoke(this, args);
        }

        /// <summary>
        ///     Triggers <see cref="CurrentTimeChanged"/>
        /// </summary>
        protected void FireCurrentTimeChanged()
        {
            OnCurrentTimeChanged();
        }

        /// <summary>
        ///     Actually invokes the <see cref="CurrentTimeChanged"/> event. Virtual method so sub-classes may override for closer control
        /// </summary>
        protected virtual void OnCurrentTimeChanged()
        {
            CurrentTimeChanged?.Invoke(this, new EventArgs());
        }

        #endregion Events + Event invocation (Protected)

        #region Constants / Static

        /// <summary>
        ///     Special value for animations that animate indefinitely
        /// </summary>
        public static readonly TimeSpan InfiniteTimeSpan = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        ///     Actually dispatches animation events
        /// </summary>
        /// <param name="animation">The animation to play</param>
        /// <param name="time">The time of animation</param>
        protected static void PlayToTime(Animation animation, TimeSpan time)
        {
            // The time is clamped to [0, Duration] unless the duration is infinite, so a child
            // never plays past its own end inside a longer parent.
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            if (time > animation.Duration && animation.Duration != InfiniteTimeSpan)
            {
                time = animation.Duration;
            }

            // The subclass reads the old CurrentTime as the start of the interval, so CurrentTime
            // must be updated only after PlayToTime.
            animation.PlayToTime(time);
            animation.CurrentTime = time;
        }

        /// <summary>
        ///     Actually jumps to the specified time
        /// </summary>
        /// <param name="animation">The animation to jump on</param>
        /// <param name="time">The time of animation</param>
        /// <param name="syncTarget">Sets if the animation value should be set on jump event or not. Differs while playing or animation is paused</param>
        protected void JumpToTime(Animation animation, TimeSpan time, bool syncTarget)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            if (time > animation.Duration && animation.Duration != InfiniteTimeSpan)
            {
                time = animation.Duration;
            }

            // Unlike PlayToTime, CurrentTime is set first here because the jump has no 'from'
            // interval.
            animation.CurrentTime = time;
            animation.JumpToTime(time, syncTarget);
        }
        #endregion Constants / Static

        #region Properties

        /// <summary>
        ///     Gets the duration of the animation
        /// </summary>
        /// <remarks>
        ///     If the animation has <see cref="Repeat"/> set to <see cref="Indefinite"/>, the duration is <see cref="InfiniteTimeSpan"/>.
        ///     Use <see cref="TotalDuration"/> for the duration including all repetitions. Note that the duration always starts at zero.
        /// </remarks>
        public TimeSpan Duration
        {
            get
            {
                // With indefinite repeat, Duration reports the infinite marker instead of the
                // stored single-pass length.
                if (Repeat == Indefinite)
                {
                    return InfiniteTimeSpan;
                }

                return _duration;
            }

            protected set
            {
                if (State == AnimationState.Playing)
                {
                    throw new AnimationStateException("Cannot change Duration while playing");
                }

                // Only strictly positive durations or the infinite marker are allowed, so a
                // key-frame set whose last frame is at 0 fails here.
                if (value.Ticks <= 0 && value != InfiniteTimeSpan)
                {
                    throw new ArgumentOutOfRangeException("Duration must be postive");
                }

                _duration = value;
            }
        }

        /// <summary>
        ///     Gets or sets the rate of the animation.
        /// </summary>
        /// <remarks>
        ///    <para>
        ///        0.5 for example animates at half rate. Defaults to 1.0. Values &lt; 0 are disallowed.
        ///    </para>
        /// </remarks>
        /// <seealso cref="DefaultRate"/>
        public double Rate
        {
            get
            {
                return _rate;
            }


            set
            {
                ThrowIfEmbedded<AnimationStateException>();

                if (value < 0.0)
                {
                    throw new ArgumentException("Rate must be greater or equal to zero");
                }

                double actual = value;
                // Rates below Epsilon are treated as exactly zero and stop the timer entirely
                // instead of ticking at zero speed.
                if (value < Epsilon)
                {
                    actual = 0;
                    CurrentRate = 0; // Set effective rate to zero. Final rate will be `value` though.

                    // _tickProvider is not checked for null here, so this path is not valid on an
                    // embedded or disposed instance.
                    _tickProvider.Stop(); // Stop since we do not want to keep waking the thread at this rate!
                }
                else
                {
                    // While Stopped or Paused only _rate is stored; CurrentRate picks it up on the
                    // next Resume or PlayFromStart.
                    if (State == AnimationState.Playing)
                    {
                        // Leaving a zero rate needs the timer restarted, because the zero-rate
                        // branch above stopped it.
                        if (CurrentRate < Epsilon)
                        {
                            // Was stationary. Need to resume/update timer that dictates rate.
                            CurrentRate = value;
                            _tickProvider.Start(_targetFrameRate, Tick);
                        }
                        else
                        {
                            CurrentRate = actual;
                        }
                    }
                }

                _rate = actual;
            }
        }

        /// <summary>
        ///     Gets a value indicating if the animation is embedded within another animation
        /// </summary>
        public bool IsEmbeddedAnimation => _parent != null;

        private readonly double _targetFrameRate;
        private ITickProvider _tickProvider;
        private double _rate = DefaultRate;
        private TimeSpan _currentTime;
        private Animation _parent;

        #endregion Properties

        #region Constants

        /// <summary>
        /// State of animation
        /// </summary>
        public enum AnimationState
        {
            /// <summary>
            ///     Animation is Paused
            /// </summary>
            Paused,

            /// <summary>
            ///     Animation is Playing
            /// </summary>
            Playing,

            /// <summary>
            ///     Animation is Stopped
            /// </summary>
            Stopped
        }

        /// <summary>
        ///     Indicates that the animation should repeat indefinitely
        /// </summary>
        public const int Indefinite = -1;

        /// <summary>
        ///     Indicates that the animation should be played exactly once.
        /// </summary>
        public const int DefaultRepeat = 0;

        /// <summary>
        ///     Default animation rate (1.0)
        /// </summary>
        public const double DefaultRate = 1.0;

        /// <summary>
        ///     Default animation update frequency. 
        /// </summary>
        public const double DefaultTargetFrameRate = 30;

        /// <summary>
        /// This tolerance separates a zero rate from a positive one and a zero span from a nonzero
        /// one.
        /// </summary>
        private const double Epsilon = 1E-12;

        #endregion

        #region Protected session

        /// <summary>
        ///     Jumps to the specified time on the animation at the interpolation parameter
        /// </summary>
        /// <param name="time">The time</param>
        /// <param name="syncTarget">Indicates if animation should set its underlying value. Differs when animation is playing or paused</param>
        protected abstract void JumpToTime(TimeSpan time, bool syncTarget);

        /// <summary>
        ///     Plays animation to specified time
        /// </summary>
        /// <param name="time">The time to play to</param>
        protected abstract void PlayToTime(TimeSpan time);

        protected bool HasParent
        {
            get
            {
                return Parent != null;
            }
        }

        protected double CurrentRate { get; private set; }

        /// <summary>
        /// Limits an interpolation fraction to [0, 1]; for example 1.3 becomes 1.0 and -0.2 becomes
        /// 0.0.
        /// </summary>
        protected static double Clamp01(double value)
        {
            if (value < 0)
            {
                return 0.0;
            }

            if (value > 1)
            {
                return 1.0;
            }

            return value;
        }

        protected float CalculateFraction(long value, long total)
        {
            // Dividing by a zero span would give NaN or infinity, so an empty span yields 0. For
            // example, value 5, total 20 gives 0.25.
            return total < Epsilon ? 0.0f : (float)Clamp01((double)value / total);
        }

        #endregion

        #region Private section

        private AnimationState _state;
        private TimeSpan _duration;
        private int _remaining;
        private int _repeat;

        private void ThrowIfPlayingOrPaused()
        {
            if (State == AnimationState.Playing || State == AnimationState.Paused)
            {
                throw new AnimationStateException("Property cannot be changed while animation is playing or is paused");
            }
        }

        private void ThrowIfEmbedded<TE>() where TE : Exception, new()
        {
            if (HasParent)
            {
                // The thrown type is always AnimationStateException whatever TE is, so the cast
                // only succeeds when TE is compatible with it.
                throw (TE)Activator.CreateInstance(typeof(AnimationStateException), new object[] { "Cannot play an animation that is embedded into another animation" });
            }
        }

        /// <summary>
        ///     Gets the TotalDuration the animation plays, including repetitions.
        /// </summary>
        /// <remarks>
        /// 	<para>
        /// 		If repeat is set to a value other than <see cref="Indefinite"/>, the Duration will be multiplied by Repeat + 1. For
        /// 		example, if Duration is 3 seconds and Repeat is 2, the TotalDuration will be 9 seconds.
        /// 	</para></remarks>
        public TimeSpan TotalDuration
        {
            get
            {
                // Example: a Duration of 3 s and Repeat 2 gives 9 s. Indefinite uses
                // Timeout.InfiniteTimeSpan, which is also -1 ms.
                return Repeat == Indefinite ? Timeout.InfiniteTimeSpan : new TimeSpan(Duration.Ticks * (Repeat + 1));
            }
        }

        /// <summary>
        ///     Gets or sets the current animation position
        /// </summary>
        public TimeSpan CurrentTime
        {
            get
            {
                return _currentTime;
            }

            // The setter raises CurrentTimeChanged on every assignment, including when the value
            // is the same, so it fires on every tick.
            private set
            {
                // ReSharper disable once UseNullPropagation
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentException("Time cannot be negative");
                }

                _currentTime = value;
                FireCurrentTimeChanged();
            }
        }


        /// <summary>
        ///     Gets or sets the parent animation. Used to embed the animation into another.
        /// </summary>
        internal Animation Parent
        {
            get
            {
                return _parent;
            }

            // Only direct self-parenting is rejected; longer cycles through other animations are
            // not checked.
            set
            {
                // ReSharper disable once UseNullPropagation
                if (value == this)
                {
                    throw new ArgumentException("Animation cannot be parent to itself");
                }

                // The child's own timer is disposed and the parent's is borrowed. Setting the
                // parent to null leaves the child with no timer at all.
                bool ownsTickProvider = _parent == null;
                _parent = value;
                if (_tickProvider != null)
                {
                    if (ownsTickProvider)
                    {
                        _tickProvider.Dispose();
                    }

                    _tickProvider = null;
                }

                if (_parent != null)
                {
                    _tickProvider = _parent._tickProvider;
                }
            }
        }

        /// <summary>
        ///     Gets the state of animation (read-only)
        /// </summary>
        /// <value>
        /// 	The state of the animation (playing, stopped or paused).
        /// </value>
        public AnimationState State
        {
            get
            {
                return _state;
            }

            private set
            {
                _state = value;
                FireAnimationStateChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the number of times the animation repeat.
        /// </summary>
        /// <value>
        /// 	The repeat. 0 means that it will do the animation once, but won't repeat it.
        /// 	<see cref="Indefinite"/> means that it will go on forever.
        /// </value>
        public int Repeat
        {
            get
            {
                return _repeat;
            }

            set
            {
                if (value != Indefinite && value < 0)
                {
                    throw new ArgumentException("Repeat cannot be negative");
                }

                // Repeat is fixed while Playing or Paused because _remaining was already derived
                // from it in PlayFromStart.
                ThrowIfPlayingOrPaused();
                _repeat = value;
            }
        }

        /// <summary>
        /// Jumps write to the target only while playing; when paused or stopped, only the position
        /// moves.
        /// </summary>
        private bool ShouldSyncOnJump
        {
            get
            {
                return State == AnimationState.Playing;
            }
        }

        /// <summary>
        /// This is the timer callback, and it runs on a thread-pool thread. ticksElapsed is scaled
        /// by CurrentRate, so rate 0.5 moves 50 ms of animation per 100 ms of real time.
        /// </summary>
        private void Tick(TimeSpan total, TimeSpan ticksElapsed)
        {
            double adjustedElapsed = ticksElapsed.Ticks * CurrentRate;
            long newTicks = CurrentTime.Ticks + (long)Math.Round(adjustedElapsed);

            // When a pass ends, the overshoot wraps into the next pass. For example, with a
            // duration of 100 ticks, 130 becomes 30, while the last pass clamps to 100.
            if (Duration != InfiniteTimeSpan && newTicks >= Duration.Ticks)
            {
                if (--_remaining <= 0)
                {
                    newTicks = Duration.Ticks;
                }
                else
                {
                    // A single long tick that spans several passes only decrements _remaining by
                    // one.
                    newTicks %= Duration.Ticks;
                }
            }

            var newSpan = TimeSpan.FromTicks(newTicks);
            // PlayToTime must run before CurrentTime is assigned, because it reads the old
            // CurrentTime as the interval start.
            PlayToTime(newSpan);
            CurrentTime = newSpan;
            if (_remaining > 0 || _remaining == Indefinite)
            {
                return;
            }

            // The animation stops before raising Finished, so handlers see the Stopped state and
            // may restart it.
            Stop();
            FireAnimationFinished();
        }
        #endregion Private section
    }
}
