/*
 * Supplies millisecond timestamps from the Windows performance counter, falling back to
 * Environment.TickCount, and pairs values with them. Win32OSClockSource picks its clock once at
 * construction; Timestamper reads its Frequency once to derive a milliseconds-per-tick factor and
 * multiplies each TickCount reading by it. TimestampedData carries a timestamp beside a value, and
 * Transform keeps that timestamp while changing the value.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591
#pragma warning disable 1591

namespace Tobii.Statistics.Client.Utils.Timing
{
    public interface ITimestamper
    {
        double GetTimestampMs();
        ITimestampedData<T> Timestamp<T>(T data);
    }

    public interface IOSClockSource
    {
        bool IsHighResolutionClockSource { get; }

        long Frequency { get; }

        long TickCount { get; }
    }

    public interface ITimestampedData
    {
        double Timestamp { get; set; }
    }

    public interface ITimestampedData<T> : ITimestampedData
    {
        T Data { get; set; }
    }

    public class TimestampedData<T> : ITimestampedData<T>
    {
        public double Timestamp { get; set; }

        public T Data { get; set; }
    }

    public static class TimestampedDataExtensions
    {
        /// <summary>
        /// Applies transform only to the payload and copies the source timestamp unchanged; data is
        /// dereferenced directly, so a null data throws.
        /// </summary>
        public static ITimestampedData<TResult> Transform<TSource, TResult>(
            this ITimestampedData<TSource> data,
            System.Func<TSource, TResult> transform)
        {
            return new TimestampedData<TResult>()
            {
                Data = transform(data.Data),
                Timestamp = data.Timestamp
            };
        }
    }

    public class Timestamper : ITimestamper
    {
        private readonly Win32OSClockSource _clockSource;
        private readonly double _factorMs;

        public Timestamper()
        {
            _clockSource = new Win32OSClockSource();
            // A frequency of 10,000,000 ticks per second gives 0.0001 ms per tick; in fallback
            // mode the frequency is 1000, giving a factor of exactly 1.
            _factorMs = 1000.0 / _clockSource.Frequency;
        }

        public double GetTimestampMs()
        {
            return _clockSource.TickCount * _factorMs;
        }

        /// <summary>
        /// The timestamp is taken when this call runs, not when the data was produced.
        /// </summary>
        public ITimestampedData<T> Timestamp<T>(T data)
        {
            return new TimestampedData<T>()
            {
                Data = data,
                Timestamp = GetTimestampMs()
            };
        }
    }

    public class Win32OSClockSource : IOSClockSource
    {
        private readonly bool _isHighResolution;
        private readonly long _frequency;

        public Win32OSClockSource()
        {
            var ret = Kernel32Clock.QueryPerformanceFrequency(out _frequency);
            // A failed query (return 0) and a reported 1000 Hz both select the millisecond
            // fallback.
            _isHighResolution = ret != 0 && _frequency != 1000;
            if (!_isHighResolution)
            {
                // Forcing 1000 makes Frequency match Environment.TickCount, which counts
                // milliseconds.
                _frequency = 1000;
            }
        }

        public bool IsHighResolutionClockSource
        {
            get { return _isHighResolution; }
        }

        public long Frequency
        {
            get { return _frequency; }
        }

        public long TickCount
        {
            get
            {
                if (_isHighResolution)
                {
                    long tickCount = 0;
                    // A zero return means the counter read failed, and control falls through to
                    // Environment.TickCount.
                    if (Kernel32Clock.QueryPerformanceCounter(out tickCount) > 0)
                    {
                        return tickCount;
                    }
                }

                // Environment.TickCount is milliseconds since system start held in an int, widened
                // to long here; it wraps to negative values after about 24.9 days.
                return Environment.TickCount;
            }
        }
    }

    /// <summary>
    /// P/Invoke bindings to kernel32; each function returns nonzero on success and writes its
    /// result to the out argument.
    /// </summary>
    internal static class Kernel32Clock
    {
        private const string DllImportPath = "kernel32.dll";

        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible", Justification = "NativeMethods class")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId="0#", Justification="Marshalling")]
        [DllImport(DllImportPath, SetLastError = true)]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "This is the NativeMethods class")]
        public static extern int QueryPerformanceCounter(out  long count);

        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible", Justification = "NativeMethods class")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId="0#", Justification="Marshalling")]
        [DllImport(DllImportPath, SetLastError = true)]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "This is the NativeMethods class")]
        public static extern int QueryPerformanceFrequency(out long frequency);
    }
}
