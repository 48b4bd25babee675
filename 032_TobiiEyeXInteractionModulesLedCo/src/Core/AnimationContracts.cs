using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    /// Receives a timer pulse: the time since the timer started and the time since the last pulse.
    /// </summary>
    public delegate void Tick(TimeSpan total, TimeSpan elapsed);

    /// <summary>
    /// Writes an animated value to its target.
    /// </summary>
    public delegate void WritableValue<in T>(T value);

    /// <summary>
    /// Reads an animated target's current value.
    /// </summary>
    public delegate T ReadableValue<out T>();

    /// <summary>
    /// Interpolates between two values by a fraction in [0, 1].
    /// </summary>
    public delegate T Lerp<T>(T from, T to, double fraction);

    /// <summary>
    /// A clock that pulses a receiver at a target rate until stopped.
    /// </summary>
    public interface ITickProvider : IDisposable
    {
        /// <summary>
        /// False if already running.
        /// </summary>
        bool Start(double targetFrequency, Tick receiver);

        bool Stop();
    }

    /// <summary>
    /// Something a Player can play.
    /// </summary>
    public interface IAnimatable
    {
        event EventHandler<EventArgs> AnimationFinished;

        void Play();

        void Stop();
    }

    /// <summary>
    /// An animation on a timeline.
    /// </summary>
    public interface IAnimation
    {
        TimeSpan Duration { get; }

        TimeSpan CurrentTime { get; }

        void Pause();

        void JumpTo(TimeSpan time);
    }

    /// <summary>
    /// An animation that needs the LED control it plays on before it starts; the Player does not
    /// play it when Initialize returns false.
    /// </summary>
    public interface ILedAnimation : IAnimatable
    {
        bool Initialize(ILedControl control);
    }

    /// <summary>
    /// A value that an animation can read, write and interpolate.
    /// </summary>
    public interface IInterpolatable<T>
    {
        ReadableValue<T> Readable { get; }

        WritableValue<T> Writable { get; }

        T Value { get; set; }

        Lerp<T> Lerp { get; }
    }

    /// <summary>
    /// Maps the linear progress t in [0, 1] to the interpolation progress.
    /// </summary>
    public interface ICurve
    {
        double Curve(double t);
    }

    /// <summary>
    /// Animates a value from From to To over the duration, writing the interpolated value on every
    /// frame. Each subclass says which values are in range; From and To are checked when set.
    /// </summary>
    public abstract class Transition<T> : Animation
    {
        private readonly WritableValue<T> _writableValue;
        private readonly Lerp<T> _lerp;
        private T _from;
        private T _to;

        protected Transition(TimeSpan duration, WritableValue<T> writableValue, Lerp<T> lerp)
            : this(duration, writableValue, lerp, DefaultTargetFrameRate)
        {
        }

        protected Transition(TimeSpan duration, WritableValue<T> writableValue, Lerp<T> lerp, T from, T to)
            : this(duration, writableValue, lerp, from, to, new AnimationTimer())
        {
        }

        protected Transition(TimeSpan duration, WritableValue<T> writableValue, Lerp<T> lerp, T from, T to, ITickProvider tickProvider)
            : base(DefaultTargetFrameRate, tickProvider)
        {
            _writableValue = writableValue;
            _lerp = lerp;
            From = from;
            To = to;
            Duration = duration;
        }

        protected Transition(TimeSpan duration, WritableValue<T> writableValue, Lerp<T> lerp, double targetFrameRate)
            : base(targetFrameRate)
        {
            _writableValue = writableValue;
            _lerp = lerp;
            Duration = duration;
        }

        public T From
        {
            get { return _from; }
            set
            {
                AssertValueInRange(value);
                _from = value;
            }
        }

        public T To
        {
            get { return _to; }
            set
            {
                AssertValueInRange(value);
                _to = value;
            }
        }

        protected abstract void AssertValueInRange(T value);

        protected override void JumpToTime(TimeSpan time, bool syncTarget)
        {
            if (syncTarget)
            {
                WriteAt(time);
            }
        }

        protected override void PlayToTime(TimeSpan time)
        {
            WriteAt(time);
        }

        private void WriteAt(TimeSpan time)
        {
            _writableValue(_lerp(From, To, CalculateFraction(time.Ticks, Duration.Ticks)));
        }
    }
}
