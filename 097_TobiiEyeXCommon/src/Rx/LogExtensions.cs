using System;
using System.Linq;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// Observable extensions for logging events.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Logs the string representation of data to the log file when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> LogInfo<TSource>(this IObservable<TSource> source)
        {
            // Each subscriber gets its own subscription to the source, so every event is logged
            // once per subscriber.
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(value =>
                    {
                        // Throws NullReferenceException for a null value, which Do forwards as
                        // OnError and ends the stream.
                        LoggingService.LogInfo<TSource>(value.ToString(), null);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Logs a message to the log file when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">The message to log.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> LogInfo<TSource>(this IObservable<TSource> source, string message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(_ =>
                    {
                        // The same message is logged for every event; TSource is passed as the
                        // logger's type argument.
                        LoggingService.LogInfo<TSource>(message, null);
                    })
                    .Subscribe(observer);
            });
        }


        /// <summary>
        /// Logs a message to the log file when an event occurs. The resulting message
        /// will be determined using the supplied message function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">Given the data from the source event produces the string that
        /// will be logged.</param>
        /// <returns>The source.</returns>
        public static IObservable<TSource> LogInfo<TSource>(this IObservable<TSource> source, Func<TSource, string> message)
        {
            return Observable.Create<TSource>(observer =>
            {
                return source
                    .Do(value =>
                    {
                        // An exception from the message function ends the stream with OnError
                        // instead of passing the value on.
                        LoggingService.LogInfo<TSource>(message(value), null);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Logs the string representation of timestamped data to the log file when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The source.</returns>
        public static IObservable<ITimestampedData<TSource>> LogInfo<TSource>(this IObservable<ITimestampedData<TSource>> source)
        {
            // This overload is chosen over the plain one when the source is typed as timestamped
            // data, so the log line carries the data's own timestamp.
            return Observable.Create<ITimestampedData<TSource>>(observer =>
            {
                return source
                    .Do(value =>
                    {
                        // Both parts are formatted with their ToString; a null Data gives an empty
                        // string after the colon. The type argument is the inner data type, not
                        // the wrapper.
                        LoggingService.LogInfo<TSource>(value.Timestamp + ": " + value.Data, null);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Logs a message to the log file when an event occurs.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">The message to log.</param>
        /// <returns>The source.</returns>
        public static IObservable<ITimestampedData<TSource>> LogInfo<TSource>(this IObservable<ITimestampedData<TSource>> source, string message)
        {
            return Observable.Create<ITimestampedData<TSource>>(observer =>
            {
                return source
                    .Do(item =>
                    {
                        LoggingService.LogInfo<TSource>(item.Timestamp + ": " + message, null);
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Logs a timestamped message to the log file when an event occurs. The resulting message
        /// will be determined using the supplied message function.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="message">Given the data from the source event produces the string that
        /// will be logged.</param>
        /// <returns>The source.</returns>
        public static IObservable<ITimestampedData<TSource>> LogInfo<TSource>(this IObservable<ITimestampedData<TSource>> source, Func<TSource, string> message)
        {
            return Observable.Create<ITimestampedData<TSource>>(observer =>
            {
                return source
                    .Do(item =>
                    {
                        // The message function gets only the inner data; the timestamp is always
                        // prefixed here.
                        LoggingService.LogInfo<TSource>(item.Timestamp + ": " + message(item.Data), null);
                    })
                    .Subscribe(observer);
            });
        }
    }
}
