/*
 * A value paired with a millisecond timestamp. Transform maps the value and keeps the original
 * timestamp, so derived data still refers to the time of capture.
 */
using System;

namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public class TimestampedData<T> : ITimestampedData<T>
    {
        public double Timestamp { get; set; }
        public T Data { get; set; }
    }

    public static class TimestampedDataExtensions
    {
        public static ITimestampedData<TResult> Transform<TSource, TResult>(this ITimestampedData<TSource> data,
            Func<TSource, TResult> transform)
        {
            return new TimestampedData<TResult>
            {
                Data = transform(data.Data),
                Timestamp = data.Timestamp
            };
        }
    }
}
