/*
 * Decides whether the user is active from the time elapsed since the last keyboard or mouse input.
 * `LastInputProvider` reads the system's last-input tick through `GetLastInputInfo`, and returns 0
 * for inputs that fall inside a window set by `IgnoreInputForInterval`. `HidStatusProvider` polls
 * on a timer created by `Change`, compares the elapsed time against a threshold, and calls its
 * callback only when the active state flips. `Change` must be called before any polling starts.
 * `Halt` stops polling by passing an infinite interval.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Holds the two timings that `Change` takes: the idle threshold and the polling interval.
    /// </summary>
    public struct HidStatusProviderData
    {
        /// <summary>
        /// How much time should have past since last mouse/keyboard input for the user to be considered
        /// inactive
        /// </summary>
        public TimeSpan InputPresentToAbsentTime { get; set; }

        /// <summary>
        /// How often should the HID status provider check if there has been any input
        /// </summary>
        public TimeSpan CheckInputInterval { get; set; }
    }

    public static class HidStatusProviderExtensions {

        public static void Halt(this IHidStatusProvider hidStatusProvider)
        {
            // Passes a zero threshold and an infinite interval. `Change` then disposes a running
            // timer and skips the immediate check.
            hidStatusProvider.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }
    }
    public class LastInputProvider : ILastInputProvider
    {
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Field layout for the native `GetLastInputInfo` call. `CbSize` must hold the struct size
        /// before the call.
        /// </summary>
        internal struct LASTINPUTINFO
        {
            public uint CbSize;

            // Tick count when last input event was received
            public uint DwTime;
        }

        /// <summary>
        /// Bounds of the ignore window, as ticks from `Environment.TickCount`. A start of 0 means
        /// no window is set.
        /// </summary>
        private long _ignoredInputEndTimeTicks = 0;
        private long _ignoredInputStartTimeTicks = 0;
        /// <summary>
        /// The last tick already reported as ignored. Repeated polls that see the same input return
        /// 0 at the equality check and do not log again.
        /// </summary>
        private long _lastignoredInput = 0;

        private readonly object _lock = new object();
        
        public uint GetCurrentInputTimeTicks()
        {
            var lastInputInfo = new LASTINPUTINFO();

            lastInputInfo.CbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInputInfo);

            // A failed native call returns 0, the same value used for ignored input. The caller
            // then measures elapsed time from tick 0.
            if (!GetLastInputInfo(ref lastInputInfo))
                return 0;
            lock (_lock)
            {
                // If ignored interval not set or last input was before ignore interval then return the tick count of last input
                if (_ignoredInputStartTimeTicks == 0 || lastInputInfo.DwTime < _ignoredInputStartTimeTicks)
                {
                    return lastInputInfo.DwTime;
                }
                // If last input is equal to last ignored input then return zero
                if (_lastignoredInput == lastInputInfo.DwTime)
                {
                    // Example: `IgnoreInputForInterval(500)` at tick 10000 sets the window to
                    // 10000–10500. An input at 10200 is recorded and 0 is returned. Polling again
                    // with 10200 still pending lands here and returns 0.
                    return 0;
                }
                // If last input is greater than ignored interval then reset ignored input values and return tick count of last input
                if(lastInputInfo.DwTime > _ignoredInputEndTimeTicks)
                {
                    // Continuing the example, the first input after 10500, such as 10600, clears
                    // the window and is returned normally. Any later input is then handled by the
                    // first check.
                    _ignoredInputStartTimeTicks = 0;
                    _ignoredInputEndTimeTicks = 0;
                    _lastignoredInput = 0;
                    return lastInputInfo.DwTime;
                }
                // Input within ignored interval so ignore this input. set last ignored input and return zero
                _lastignoredInput = lastInputInfo.DwTime;
                var millisecondsDiff = lastInputInfo.DwTime - _ignoredInputStartTimeTicks;
                this.LogInfo($"Ignored input with tick count {lastInputInfo.DwTime} as it is within ignored interval, Milliseconds diff {millisecondsDiff}");
                return 0;
            }
        }

        public void IgnoreInputForInterval(int ignoreInputTimeMs)
        {
            lock (_lock)
            {
                // Casting to `uint` keeps the start in the same unsigned range as `DwTime`, even
                // after `TickCount` has wrapped to negative values.
                _ignoredInputStartTimeTicks = (uint)Environment.TickCount;
                _ignoredInputEndTimeTicks = _ignoredInputStartTimeTicks + ignoreInputTimeMs;
                this.LogInfo($"Ignore input from tick count {_ignoredInputStartTimeTicks} to  {_ignoredInputEndTimeTicks}");
            }
            
        }
    }

    public class HidStatusProvider : IHidStatusProvider
    {
        /// <summary>
        /// Equals `int.MaxValue`. `Change` rejects thresholds at or above this value, so the
        /// floored millisecond count always fits the `uint` cast.
        /// </summary>
        private const uint MaxDurationMs = int.MaxValue;

        private readonly ITimerFactory _timerFactory;

        private readonly ILastInputProvider _lastInputProvider;

        private readonly HidStatusCallback _callback;

        /// <summary>
        /// Starts as false. If the first check finds the user active, the callback fires with true.
        /// If it finds the user inactive, `GetAndSet` returns an equal value and nothing fires.
        /// </summary>
        private readonly AtomicBool _userIsActive;

        /// <summary>
        /// The threshold in whole milliseconds, written by `Change` under `_timingLock`.
        /// </summary>
        private uint _presentToAbsentDurationMilliseconds;

        private TimeSpan _periodicity;

        private ITimer _timer;

        private readonly object _timingLock = new object();
        private readonly object _callbackLock = new object();

        public HidStatusProvider(
            ILastInputProvider lastInputProvider,
            ITimerFactory timerFactory,
            HidStatusCallback callback)
        {
            _lastInputProvider = lastInputProvider;
            _timerFactory = timerFactory;
            _callback = callback;
            _userIsActive = new AtomicBool(false);
            _presentToAbsentDurationMilliseconds = 0;
            _periodicity = Timeout.InfiniteTimeSpan;
        }

        public void Change(TimeSpan inputPresentToAbsentTime, TimeSpan checkInputInterval)
        {
            if (inputPresentToAbsentTime < TimeSpan.Zero || inputPresentToAbsentTime >= TimeSpan.FromMilliseconds(MaxDurationMs))
            {
                throw new ArgumentOutOfRangeException(string.Format("InputPresentToAbsentTime property in {0} must be set to a valid timespan in [0, {1}) milliseconds", nameof(HidStatusProvider), MaxDurationMs));
            }

            // `Timeout.InfiniteTimeSpan` is −1 ms, so it has to be allowed before the
            // negative-value check.
            if (checkInputInterval != Timeout.InfiniteTimeSpan && checkInputInterval < TimeSpan.Zero)
            {
                throw new ArgumentException(string.Format("CheckInputInterval property in {0} must be set to a valid timespan in [0, long.MaxValue] or TimeSpan.InfiniteTimeSpan. Was: {1}", nameof(HidStatusProvider), checkInputInterval));
            }

            // Fractions are dropped: 1500.9 ms becomes 1500.
            var presentToAbsentDurationMilliseconds = (uint)Math.Floor(inputPresentToAbsentTime.TotalMilliseconds);

            lock (_timingLock)
            {
                _presentToAbsentDurationMilliseconds = presentToAbsentDurationMilliseconds;
                _periodicity = checkInputInterval;

                // There are three paths. With no timer yet, one is created, even when the interval
                // is infinite. An infinite interval disposes an existing timer. Any other interval
                // retimes the existing one.
                if (_timer == null)
                {
                    this.LogInfo("Starting user input status provider.");

                    // Both the due time and the period equal the interval, so the first tick comes
                    // one interval later. The check at the end of `Change` covers the start.
                    _timer = _timerFactory.Create(
                        state => CheckUserInput(),
                        null,
                        _periodicity,
                        _periodicity);
                }
                else if (checkInputInterval == Timeout.InfiniteTimeSpan)
                {
                    this.LogInfo("Stopped user input status provider.");
                    _timer.Dispose();
                    _timer = null;
                }
                else
                {
                    this.LogInfo("Changed timings for user input status provider.");
                    _timer.Change(_periodicity, _periodicity);
                }
            }

            // Check state now in order to notify callback with initial value
            if (checkInputInterval != Timeout.InfiniteTimeSpan)
            {
                // This runs outside `_timingLock`, so the callback can fire on the caller's thread
                // during `Change`.
                CheckUserInput();
            }
        }

        public bool IsUserActive()
        {
            // This is a full check rather than a cached read, so calling it can fire the callback
            // on the caller's thread.
            return CheckUserInput();
        }

        private bool HasUserProvidedInputRecently()
        {
            var timeInMs = _timerFactory.TimeProvider.SystemTickCountMilliseconds;
            var lastInputTimeInMs = _lastInputProvider.GetCurrentInputTimeTicks();

            // Example: a threshold of 60000, now at 1000000 and the last input at 950000 gives
            // 50000, which is below the threshold, so the user is active. A returned 0 makes the
            // elapsed time 1000000, so the user is not active.
            return timeInMs - lastInputTimeInMs < _presentToAbsentDurationMilliseconds;
        }

        private bool CheckUserInput()
        {
            var userIsActive = HasUserProvidedInputRecently();

            // `GetAndSet` returns the previous value. An equal value means there was no
            // transition, so no callback is made.
            if (_userIsActive.GetAndSet(userIsActive) == userIsActive)
            {
                return userIsActive;
            }

            // Serialises callbacks coming from the timer thread and from direct calls to `Change`
            // or `IsUserActive`.
            lock (_callbackLock)
            {
                _callback(userIsActive);
            }

            return userIsActive;
        }
    }
}
