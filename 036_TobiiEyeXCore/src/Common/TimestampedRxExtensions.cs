using System;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// Maps whole timestamped items (not just their data) to new data under the item's timestamp.
    /// </summary>
    internal static class TimestampedRxExtensions
    {
        public static IObservable<ITimestampedData<TResult>> Transform<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector)
            where TSource : ITimestampedData
        {
            return source.Select(item => (ITimestampedData<TResult>)TimestampedData.Create(selector(item), item.Timestamp));
        }
    }
}
