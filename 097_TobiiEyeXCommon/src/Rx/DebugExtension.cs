using System;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// Provides a set of static methods for debugging Rx sequences.
    /// They perform a no-operation and pass the items through unchanged.
    /// </summary>
    public static class DebugExtension
    {
        /// <summary>
        /// Passes the items through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> Debug<TSource>(this IObservable<TSource> source, string message)
        {
            // Create defers subscribing to source until an observer subscribes, with one
            // subscription per observer.
            return
                Observable.Create<TSource>(observer => source.Do(_ => {}).Subscribe(observer));
        }

        /// <summary>
        /// Passes the items through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> Debug<TSource>(this IObservable<TSource> source, Func<TSource, string> message)
        {
            return
               Observable.Create<TSource>(observer => source.Do(value => { }).Subscribe(observer));
        }

        /// <summary>
        /// Timestamps the items and passes their values through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> DebugWithTimestamp<TSource>(this IObservable<TSource> source, string message)
        {
            // Timestamp wraps each item and Select unwraps it again, so observers receive the
            // original values.
            return
                Observable.Create<TSource>(observer => source.Timestamp().Do(item =>
                {}).Select(item => item.Value).Subscribe(observer));
        }

        /// <summary>
        /// Timestamps the items and passes their values through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> DebugWithTimestamp<TSource>(this IObservable<TSource> source, Func<TSource, string> message)
        {
            return
                Observable.Create<TSource>(observer => source.Timestamp().Do(item =>
                { }).Select(item => item.Value).Subscribe(observer));
        }

        /// <summary>
        /// Passes through items implementing the <see cref="ITimestampedData"/> interface; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> DebugTimestamped<TSource>(this IObservable<TSource> source, string message) where TSource : ITimestampedData
        {
            // The ITimestampedData constraint only limits which sequences can use this; items pass
            // through unchanged.
            return
                Observable.Create<TSource>(observer => source.Do(item => {}).Subscribe(observer));
        }

        /// <summary>
        /// Passes through items implementing the <see cref="ITimestampedData"/> interface; <paramref name="message"/> is not written.
        /// The behavior does not produce additonal side-effects.
        /// </summary>
        public static IObservable<TSource> DebugTimestamped<TSource>(this IObservable<TSource> source, Func<TSource, string> message) where TSource : ITimestampedData
        {
            return
                Observable.Create<TSource>(observer => source.Do(item => { }).Subscribe(observer));
        }

        /// <summary>
        /// Evaluates the <paramref name="predicate"/> for the items in the <paramref name="source"/> sequence and passes them through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> DebugIf<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate, string message)
        {
            return
                Observable.Create<TSource>(observer =>
                    source.Do(data =>
                    {
                        // The predicate runs once per item on the source thread, so an exception
                        // it throws reaches the observer as OnError and ends the sequence.
                        if (predicate(data))
                        {
                        }
                    }).Subscribe(observer));
        }

        /// <summary>
        /// Evaluates the <paramref name="predicate"/> for the items in the <paramref name="source"/> sequence and passes them through; <paramref name="message"/> is not written.
        /// </summary>
        public static IObservable<TSource> DebugIf<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate, Func<TSource, string> message)
        {
            return
                Observable.Create<TSource>(observer =>
                    source.Do(data =>
                    {
                        // The predicate runs for every item even though nothing depends on its
                        // result; any side effects of it still happen.
                        if (predicate(data))
                        {
                        }
                    }).Subscribe(observer));
        }
    }
}
