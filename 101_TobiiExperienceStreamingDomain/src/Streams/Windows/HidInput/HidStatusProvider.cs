/*
 * Decides whether the user is present from how long ago the last input was seen, and reports
 * transitions through a callback. Change validates the timings, then starts, retimes or disposes a
 * periodic timer under _timingLock, and runs one check at once. Each timer tick and each
 * IsUserActive call go through CheckUserInput. That method compares the elapsed tick count with
 * the threshold and fires the callback only when the result differs from the stored flag. HidData
 * maps the resulting status onto the aggregated presence status, and HidStatusStreamSettings
 * carries the two timings.
 */
using System;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput
{
    public struct HidData : AggregatedPresence.IGenericPresenceData
    {
        public Timestamp Timestamp { get; set; }
        public HidStatus Status { get; set; }
        /// <summary>
        /// Away and Present map to their generic counterparts; every other status value yields
        /// Unknown.
        /// </summary>
        public AggregatedPresence.GenericStatus? GenericStatus
        {
            get
            {
                switch (Status)
                {
                    case HidStatus.Away:
                        return AggregatedPresence.GenericStatus.Away;
                    case HidStatus.Present:
                        return AggregatedPresence.GenericStatus.Present;
                    default:
                        return AggregatedPresence.GenericStatus.Unknown;
                }
            }
        }
    }

    internal class HidStatusProvider : IHidStatusProvider
    {
        /// <summary>
        /// _timingLock guards the timer and timing fields in Change. _callbackLock keeps callbacks
        /// from the timer and from direct callers from overlapping.
        /// </summary>
        private readonly object _timingLock = new object();
        private readonly object _callbackLock = new object();
        /// <summary>
        /// This is 2147483647 ms. The threshold must stay below it so that the floored value fits
        /// the uint field.
        /// </summary>
        private const uint MaxDurationMs = uint.MaxValue / 2;

        private readonly ITimerFactory _timerFactory;
        private readonly ILastInputProvider _lastInputProvider;
        private readonly HidStatusCallback _callback;
        private readonly AtomicBool _userIsActive;
        private uint _presentToAbsentDurationMilliseconds;
        private TimeSpan _periodicity;
        private ITimer _timer;

        public HidStatusProvider(ILastInputProvider lastInputProvider, ITimerFactory timerFactory, HidStatusCallback callback)
        {
            _lastInputProvider = lastInputProvider;
            _timerFactory = timerFactory;
            _callback = callback;
            // Starts false, so the first check that finds input calls back with true, while a
            // first check that finds none stays silent.
            _userIsActive = new AtomicBool(false);
            _presentToAbsentDurationMilliseconds = 0;
            _periodicity = Timeout.InfiniteTimeSpan;
        }

        public void Change(TimeSpan inputPresentToAbsentTime, TimeSpan checkInputInterval)
        {
            if (inputPresentToAbsentTime < TimeSpan.Zero || inputPresentToAbsentTime >= TimeSpan.FromMilliseconds(MaxDurationMs))
            {
                throw new ArgumentOutOfRangeException(
                    $"{nameof(HidStatusStreamSettings.InputPresentToAbsentTime)} property in {nameof(HidStatusProvider)} must be set to a valid timespan in [0, {MaxDurationMs}) milliseconds");
            }

            if (checkInputInterval != Timeout.InfiniteTimeSpan && checkInputInterval < TimeSpan.Zero)
            {
                throw new ArgumentException($"{nameof(HidStatusStreamSettings.CheckInputInterval)} property in {nameof(HidStatusProvider)} must be set to a valid timespan in [0, long.MaxValue] or TimeSpan.InfiniteTimeSpan. Was: {checkInputInterval}");
            }

            // Fractions are dropped: 1500.9 ms becomes 1500.
            var presentToAbsentDurationMilliseconds = (uint)Math.Floor(inputPresentToAbsentTime.TotalMilliseconds);

            lock (_timingLock)
            {
                _presentToAbsentDurationMilliseconds = presentToAbsentDurationMilliseconds;
                _periodicity = checkInputInterval;
                if (_timer != null)
                {
                    if (checkInputInterval == Timeout.InfiniteTimeSpan)
                    {
                        // Stop
                        this.LogInfo($"Stopped user input status provider.");
                        _timer.Dispose();
                        _timer = null;
                    }
                    else
                    {
                        // Change
                        this.LogInfo($"Changed timings for user input status provider.");
                        _timer.Change(_periodicity, _periodicity);
                    }
                }
                else
                {
                    // Start
                    this.LogInfo($"Starting user input status provider.");
                    // The first tick comes only after one full interval, which is why a check runs
                    // right after the lock.
                    _timer = _timerFactory.Create(_ => CheckUserInput(), null, _periodicity, _periodicity);
                }
            }

            // Runs outside _timingLock, so the callback is never invoked while that lock is held.
            if (checkInputInterval != Timeout.InfiniteTimeSpan)
            {
                CheckUserInput();
            }
        }

        public bool IsUserActive()
        {
            return CheckUserInput();
        }

        private bool HasUserProvidedInputRecently()
        {
            var lastInputTimeTicks = _lastInputProvider.GetCurrentInputTimeTicks();
            // The user counts as present while at most the threshold has passed since the last
            // input. Example: threshold 6000, tick count 100000 and last input 95000 give 5000, so
            // present. At 102000 with no new input the gap is 7000, and the user counts as away.
            return _timerFactory.TimeProvider.SystemTickCountMilliseconds - lastInputTimeTicks <= _presentToAbsentDurationMilliseconds;
        }

        private bool CheckUserInput()
        {
            var hasUserProvidedInputRecently = HasUserProvidedInputRecently();
            // GetAndSet returns the previous flag, so the callback fires only on a change and
            // repeated equal results are dropped.
            if (_userIsActive.GetAndSet(hasUserProvidedInputRecently) != hasUserProvidedInputRecently)
            {
                lock (_callbackLock)
                {
                    _callback(hasUserProvidedInputRecently);
                }
            }
            return hasUserProvidedInputRecently;
        }
    }

    public class HidStatusStreamSettings : IEquatable<HidStatusStreamSettings>
    {
        /// <summary>
        /// Defaults: poll every 250 ms and report absence after 6000 ms without input.
        /// </summary>
        internal TimeSpan CheckInputInterval { get; set; } = TimeSpan.FromMilliseconds(250);
        internal TimeSpan InputPresentToAbsentTime { get; set; } = TimeSpan.FromMilliseconds(6000);

        public HidStatusStreamSettings()
        {
        }

        public HidStatusStreamSettings(HidStatusStreamSettings fromSettings)
        {
            CheckInputInterval = fromSettings.CheckInputInterval;
            InputPresentToAbsentTime = fromSettings.InputPresentToAbsentTime;
        }

        public bool Equals(HidStatusStreamSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return CheckInputInterval.Equals(other.CheckInputInterval) &&
                   InputPresentToAbsentTime.Equals(other.InputPresentToAbsentTime);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return Equals((HidStatusStreamSettings)obj);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal settings get equal hashes.
        /// </summary>
        public override int GetHashCode() => (CheckInputInterval, InputPresentToAbsentTime).GetHashCode();
    }
}
