/*
 * Wraps the Win32 performance counter. If the counter is unavailable, or reports a frequency of
 * exactly 1000, it treats the clock as low-resolution. It then uses Environment.TickCount, whose
 * milliseconds match a frequency of 1000.
 */
using System;

namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public class Win32OSClockSource : IOSClockSource
    {
        private readonly bool _isHighResolution;
        private readonly long _frequency;

        public Win32OSClockSource()
        {
            var res = Kernel32Clock.QueryPerformanceFrequency(out _frequency);
            // res is 0 when QueryPerformanceFrequency fails. In that case the frequency is forced
            // to 1000, so Timestamper's factor becomes 1.
            _isHighResolution = (res != 0) && _frequency != 1000;
            if (!_isHighResolution)
                _frequency = 1000;
        }

        public bool IsHighResolutionClockSource => _isHighResolution;

        public long Frequency => _frequency;

        public long TickCount
        {
            get
            {
                // A failed counter query also falls back to Environment.TickCount.
                if (_isHighResolution)
                {
                    long counter = 0;
                    if (Kernel32Clock.QueryPerformanceCounter(out counter) > 0)
                        return counter;
                }
                return Environment.TickCount;
            }
        }
    }
}
