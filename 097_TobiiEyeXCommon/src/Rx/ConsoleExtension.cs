using System;
using System.Linq;
using System.Reactive.Linq;

using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// Observable extensions to write to the console.
    /// </summary>
    public static class ConsoleExtension
    {
        /// <summary>
        /// Writes to the console when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">The message to write to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> Console<TSource>(this IObservable<TSource> source, string message)
        {
            // Observable.Create defers subscribing to the source until this observable is
            // subscribed, so each subscriber gets its own subscription and its own console writes.
            return Observable.Create<TSource>(observer =>
            {
                // Disposing the returned subscription also disposes the subscription to the
                // source.
                return source
                    .Do(_ =>
                    {
                        // Runs before the value reaches the observer, so the console line always
                        // precedes downstream handling of the same event.
                        System.Console.WriteLine(message);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes to the console when an event occurs. The resulting string for the console
        /// will be determined using the supplied message function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">Given the data from the source event produces the string that
        /// will be written to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> Console<TSource>(this IObservable<TSource> source, Func<TSource, string> message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(value =>
                    {
                        // If the message function throws, Do forwards the exception as OnError and
                        // the stream ends; the value is not passed on.
                        System.Console.WriteLine(message(value));
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a timestamped message to the console when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">The message to write to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleWithTimestamp<TSource>(this IObservable<TSource> source, string message)
        {
            return Observable.Create<TSource>(observer =>
            {
                // Timestamp wraps each value with the time it passed through here, not any time
                // carried by the value itself.
                return source
                    .Timestamp()
                    .Do(item =>
                    {
                        // Ticks are 100 nanosecond units, so two events one millisecond apart
                        // print numbers that differ by 10000.
                        System.Console.WriteLine(item.Timestamp.Ticks + ": " + message);
                    })
                    .Select(item => item.Value)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a timestamped message to the console when an event occurs. The resulting string for the console
        /// will be determined using the supplied message function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">Given the data from the source events produces the string that
        /// will be written to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleWithTimestamp<TSource>(this IObservable<TSource> source, Func<TSource, string> message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Timestamp()
                    .Do(item =>
                    {
                        // The message function receives the unwrapped value, not the timestamped
                        // wrapper.
                        System.Console.WriteLine(item.Timestamp.Ticks + ": " + message(item.Value));
                    })
                    .Select(item => item.Value)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a timestamped message to the console when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">The message to write to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleTimestamped<TSource>(this IObservable<TSource> source, string message) where TSource : ITimestampedData
        {
            // Unlike ConsoleWithTimestamp, the time printed here comes from the data itself, so it
            // reflects when the data was produced rather than when it arrived.
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(item =>
                    {
                        // The timestamp is formatted with its own ToString, so the output format
                        // depends on the ITimestampedData implementation.
                        System.Console.WriteLine(item.Timestamp + ": " + message);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a timestamped message to the console when an event occurs. The resulting string for the console
        /// will be determined using the supplied message function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">Given the data from the source events produces the string that
        /// will be written to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleTimestamped<TSource>(this IObservable<TSource> source, Func<TSource, string> message) where TSource : ITimestampedData
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(item =>
                    {
                        // The message function receives the whole item, including its timestamp.
                        System.Console.WriteLine(item.Timestamp + ": " + message(item));
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a message to the console if the supplied predicate function returns true.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="predicate">A function that determines if the message should be written to the console.</param>
        /// <param name="message">The message to write to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleIf<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate, string message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(data =>
                    {
                        // Every value is passed on whether or not the predicate holds; the
                        // predicate only controls the console write. A throwing predicate ends the
                        // stream with OnError.
                        if (predicate(data))
                        {
                            System.Console.WriteLine(message);
                        }
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Writes a message to the console if the supplied predicate function returns true.
        /// The resulting string for the console will be determined using the supplied message
        /// function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="predicate">A function that determines if the message should be written to the console.</param>
        /// <param name="message">Given the data to consider writing to the console produces the string that
        /// will be written to the console.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> ConsoleIf<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate, Func<TSource, string> message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(data =>
                    {
                        // The message function is only called when the predicate returns true, so
                        // it may rely on the predicate's condition.
                        if (predicate(data))
                        {
                            System.Console.WriteLine(message(data));
                        }
                    })
                    .Subscribe(observer);
            });
        }
    }
}
