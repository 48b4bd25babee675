/*
 * Reports the tick count of the latest user input from GetLastInputInfo. Input that falls inside a
 * window opened by IgnoreInputForInterval is hidden and reported as 0. The window lives in three
 * fields guarded by one lock that both methods share. It closes at the first input whose tick is
 * past its end.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Experience.Streaming.Domain.Windows;
using static Tobii.Experience.Logging.Abstractions.LogExtensions;

namespace Tobii.Experience.Streaming.WindowsAdapter.HidInput
{
    internal sealed class LastInputProvider : ILastInputProvider
    {
        private readonly object _lock = new object();
        private long _ignoredInputEndTimeTicks;
        /// <summary>
        /// Zero here means no ignore window is active.
        /// </summary>
        private long _ignoredInputStartTimeTicks;
        /// <summary>
        /// Tick of the last input already ignored, so repeated polls of that same input return 0
        /// without logging it again.
        /// </summary>
        private long _lastignoredInput;

        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// The size of the structure, in bytes. This member must be set to sizeof(LASTINPUTINFO).
            /// </summary>
            public uint CbSize;

            /// <summary>
            /// The tick count when the last input event was received.
            /// For more information, see GetTickCount.
            /// </summary>
            public uint DwTime;
        }

        [DllImport("User32.dll", EntryPoint = "GetLastInputInfo")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public uint GetCurrentInputTimeTicks()
        {
            var lastInput = new LASTINPUTINFO();
            // GetLastInputInfo requires CbSize to be filled in first.
            lastInput.CbSize = (uint) Marshal.SizeOf(lastInput);
            if (GetLastInputInfo(ref lastInput) == false)
            {
                // Callers get 0 both when the call fails and when input is ignored.
                return 0;
            }

            lock (_lock)
            {
                // Input older than the window start is reported unchanged.
                if (_ignoredInputStartTimeTicks == 0 || lastInput.DwTime < _ignoredInputStartTimeTicks)
                {
                    return lastInput.DwTime;
                }

                if (_lastignoredInput == lastInput.DwTime)
                {
                    return 0;
                }

                // The first input past the end clears all three fields and is reported.
                if (lastInput.DwTime > _ignoredInputEndTimeTicks)
                {
                    _ignoredInputStartTimeTicks = 0;
                    _ignoredInputEndTimeTicks = 0;
                    _lastignoredInput = 0;
                    return lastInput.DwTime;
                }

                _lastignoredInput = lastInput.DwTime;

                var diff = lastInput.DwTime - _ignoredInputStartTimeTicks;
                this.LogInfo($"Ignored input with tick count {lastInput.DwTime} as it is within ignored interval, Milliseconds diff {diff}");
                return 0;
            }
        }

        public void IgnoreInputForInterval(int ignoreInputTimeMs)
        {
            lock (_lock)
            {
                // Environment.TickCount is an int; the uint cast maps a negative value such as -5
                // to 4294967291, matching the unsigned DwTime range.
                _ignoredInputStartTimeTicks = (uint)Environment.TickCount;
                // A start of 1000 and an interval of 500 ms ignore input ticks 1000 through 1500
                // inclusive.
                _ignoredInputEndTimeTicks = _ignoredInputStartTimeTicks + ignoreInputTimeMs;
                this.LogInfo($"Ignore input from tick count {_ignoredInputStartTimeTicks} to  {_ignoredInputEndTimeTicks}");
            }
        }
    }
}
