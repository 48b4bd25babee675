using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Tobii.EyeX.Common.Collections;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Rx
{
    public static class RxExtensions
    {
        /// <summary>
        /// Maps the data of each item through the selector, keeping the item's timestamp.
        /// </summary>
        public static IObservable<ITimestampedData<TResult>> Transform<T, TResult>(
            this IObservable<ITimestampedData<T>> source,
            Func<T, TResult> selector)
        {
            return source.Select(item => (ITimestampedData<TResult>)item.Transform(selector));
        }

        /// <summary>
        /// Like Sample, but the first value is passed on immediately instead of waiting for the
        /// first interval to end.
        /// </summary>
        public static IObservable<TSource> SampleWithoutDelay<TSource>(
            this IObservable<TSource> source,
            TimeSpan interval)
        {
            return Observable.Create<TSource>(observer =>
            {
                // The flag is created per subscription, so every subscriber gets its own first
                // value straight away.
                bool firstValue = true;
                return source
                    .Where(value =>
                    {
                        // The first value is forwarded at once and kept from Sample, so it
                        // comes out only once.
                        if (firstValue)
                        {
                            observer.OnNext(value);
                            firstValue = false;
                            return false;
                        }
                        return true;
                    })
                    .Sample(interval)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Base off of <see cref="System.Reactive.Linq.Observable.Delay"/>.
        /// This method delays the values appearing in the input sequence. The value delay (which
        /// the input values are being shifted) is run-time changeable unlike
        /// <see cref="System.Reactive.Linq.Observable.Delay"/> which is not.
        /// 
        /// The due time is read from <paramref name="dueTimeFunc"/> each time the sequence is subscribed to.
        /// </summary>
        public static IObservable<TSource> Delay<TSource>(this IObservable<TSource> source, Func<TimeSpan> dueTimeFunc)
        {
            // dueTimeFunc is evaluated inside Create, so each new subscription picks up the
            // current delay; a change does not affect existing subscriptions.
            return Observable.Create<TSource>(observer => Observable.Delay(source, dueTimeFunc()).Subscribe(observer));
        }

        /// <summary>
        /// Dynamic version of <see cref="System.Reactive.Linq.Observable.Throttle"/>.
        /// This method throttles values coming in sequence. The throttle due time value is run-time changeable
        /// unlike <see cref="System.Reactive.Linq.Observable.Throttle"/> which is not.
        /// 
        /// The due time is read from <paramref name="dueTimeFunc"/> each time the sequence is subscribed to.
        /// </summary>
        public static IObservable<TSource> Throttle<TSource>(this IObservable<TSource> source, Func<TimeSpan> dueTimeFunc)
        {
            // dueTimeFunc is read once per subscription; later changes only apply to new
            // subscribers.
            return Observable.Create<TSource>(observer => Observable.Throttle(source, dueTimeFunc()).Subscribe(observer));
        }

        /// <summary>
        /// Takes NEXT events from source observable only if most recently available data of condition observable is true.
        /// When/if false is observed on condition observable, only a completion on source will be made. Any further
        /// NEXT events will be ignored. If condition is already false when subscribing, a completion event will be sent
        /// on first subscription event.
        /// 
        /// There is no buffering in the implementation, hence subscription time on either source or condition matter.
        /// </summary>
        public static IObservable<TSource> TakeIf<TSource>(this IObservable<TSource> source, Func<bool> condition)
        {
            return Observable.Create<TSource>(observer =>
            {
                // The condition is tested for every item; the sequence completes as soon as it is
                // false.
                var subscription = source.TakeWhile(_ => condition()).Subscribe(observer);

                // condition() is also checked at subscription, so completion is sent at once if it
                // is already false.
                if (condition() == false)
                {
                    // Completion goes to the observer directly while the source subscription stays
                    // alive until the caller disposes it.
                    observer.OnCompleted();
                }

                return subscription;
            });
        }

        /// <summary>
        /// Concatenates a new observable provided by 'onCompletionSourceFunc' after previous observable
        /// has been completed. 'onCompletionSourceFunc' function is invoked with last item from the
        /// original source (i.e. input patterns observable).
        /// </summary>
        public static IObservable<TSource> ConcatWithLastItem<TSource>(
            this IObservable<TSource> source,
            Func<TSource, IObservable<TSource>> onCompletionSourceFunc)
        {
            return Observable.Create<TSource>(observer =>
            {
                // Stays default(TSource) if the source completes without any items, and that
                // default is what onCompletionSourceFunc receives.
                var lastItem = default(TSource);

                // The serial disposable swaps the finished source subscription for the follow-up
                // one, so disposing the result always ends whichever is active.
                var compositeDisposable = new SerialDisposable();
                var sourceSubscription = new SingleAssignmentDisposable();
                compositeDisposable.Disposable = sourceSubscription;
                var subscription = source.Subscribe(next =>
                    {
                        lastItem = next;
                        observer.OnNext(next);
                    },
                    observer.OnError,
                    () =>
                    {
                        var newObservable = onCompletionSourceFunc(lastItem);

                        compositeDisposable.Disposable = newObservable.Subscribe(observer);
                    });

                // Assigned after Subscribe returns; if the source completed synchronously, the
                // holder was already replaced, so this only releases the finished subscription.
                sourceSubscription.Disposable = subscription;

                return compositeDisposable;
            });
        }

        /// <summary>
        /// Throttles all nexts based on <see cref="TimestampedData.Timestamp"/>. All items arriving within
        /// time-span limit will be ignored/dropped. This method is suitable for throttling output from
        /// observables having underlying classes inheriting from <see cref="TimestampedData"/>.
        /// 
        /// Usage:
        /// In C# 4.0, you probably want to cast value of source observable into a value of
        /// source observable so the compiler guides you in what right methods to call.
        /// </summary>
        public static IObservable<TSource> Throttle<TSource>(
            this IObservable<TSource> source, double timeMs)
            where TSource : ITimestampedData
        {
            return Observable.Create<TSource>(
                observer =>
                {
                    // Starting at negative infinity lets the first item always pass, whatever its
                    // timestamp.
                    double lastTimestamp = double.NegativeInfinity;

                    // An item passes only if its timestamp is strictly greater than the last
                    // passed timestamp plus timeMs. With timeMs 100 and a pass at 1000, 1100 is
                    // dropped and 1101 passes.
                    return source
                        .Where(
                            data => data.Timestamp > lastTimestamp + timeMs)
                        .Do(
                            data => Interlocked.Exchange(ref lastTimestamp, data.Timestamp))
                        .Subscribe(observer);
                });
        }

        /// <summary>
        /// Throttles all nexts based on a timestamp attached to the items arriving determined by the user's
        /// supplied function. All items arriving within time-span limit will be ignored/dropped. This method
        /// is suitable for almost any type of arrived data. It is applier to observable sequences of type
        /// <see cref="System.ValueType"/>, value- and reference types.
        /// 
        /// Usage:
        /// In C# 4.0, you probably want to cast value of source observable into a value of
        /// source observable so the compiler guides you in what right methods to call.
        /// </summary>
        public static IObservable<TSource> Throttle<TSource>(
            this IObservable<TSource> source, double timeMs, Func<TSource, double> getTimestampFromData)
        {
            return Observable.Create<TSource>(
                observer =>
                {
                    // Per subscription state; the first item always passes.
                    double lastTimestamp = double.NegativeInfinity;

                    // The timestamp is computed once per item so the filter and the update use the
                    // same value.
                    return source
                        .Select(data => new
                        {
                            data,
                            timestamp = getTimestampFromData(data)
                        })
                        .Where(data => data.timestamp > lastTimestamp + timeMs)
                        .Do(data => Interlocked.Exchange(ref lastTimestamp, data.timestamp))
                        .Select(data => data.data)
                        .Subscribe(observer);
                });
        }

        /// <summary>
        /// Throttles all nexts based on a timestamp attached to the items arriving determined by the user's
        /// supplied function. All items arriving within time-span limit will be ignored/dropped. This method
        /// is suitable for almost any type of arrived data. It is applier to observable sequences of type
        /// <see cref="System.ValueType"/>, value- and reference types.
        /// 
        /// Additionally for for each arriving item the user is provided with
        /// a method to override a throttling timeout value.
        /// 
        /// Usage:
        /// In C# 4.0, you probably want to cast value of source observable into a value of
        /// source observable so the compiler guides you in what right methods to call.
        /// </summary>
        public static IObservable<TSource> Throttle<TSource>(
            this IObservable<TSource> source,
            double timeMs,
            Func<TSource, double> getTimestampFromData,
            Func<TSource, bool> overrideBasedOnData)
        {
            return Observable.Create<TSource>(
                observer =>
                {
                    double lastTimestamp = double.NegativeInfinity;

                    // An override lets an item through regardless of the gap, and it still resets
                    // the window to its own timestamp.
                    return source
                        .Select(
                            data => new
                            {
                                data,
                                timestamp = getTimestampFromData(data)
                            })
                        .Where(
                            data => data.timestamp > lastTimestamp + timeMs || overrideBasedOnData(data.data))
                        .Do(
                            data => Interlocked.Exchange(ref lastTimestamp, data.timestamp))
                        .Select(
                            data => data.data)
                        .Subscribe(observer);
                });
        }

        /// <summary>
        /// Completes the sequence when <paramref name="timeoutTime"/> has elapsed, unless the
        /// <paramref name="source"/> observable produces a notification first.
        /// </summary>
        public static IObservable<TSource> TimeoutWithCompletion<TSource>(
            this IObservable<TSource> source,
            TimeSpan timeoutTime)
        {
            return Observable.Create<TSource>(observer =>
            {
                // Amb keeps whichever side signals first. The timer side is reduced to its
                // completion only, so on timeout the result completes without emitting a default
                // value.
                return
                source.Amb(
                    Observable.Timer(timeoutTime)
                        .Select(timeout => default(TSource))
                        .Materialize()
                        .Where(type => type.Kind == NotificationKind.OnCompleted || type.Kind == NotificationKind.OnError)
                        .Dematerialize())
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// This method awaits the result value until <paramref name="ticker"/> observable
        /// reaches the start time plus timeout time, then completes. If the ticker fails, the method will also
        /// fail. However, ticker shouldn't fail.
        ///
        /// Using <paramref name="ticker"/> observable is a way to base the
        /// time-out against/on timestamps. So if the time-out is set to 15 seconds its
        /// subject to the difference between the timestamps on the time-line/scale
        /// sent by the ticker.
        /// </summary>
        public static IObservable<TSource> TimeoutWithCompletion<TSource>(
            this IObservable<TSource> source,
            IObservable<ITimestampedData> ticker,
            double startTime,
            double timeoutTime)
        {
            return Observable.Create<TSource>(observer =>
            {
                // The timeout uses ticker timestamps, not wall-clock time. With startTime 1000 and
                // timeoutTime 15000, the first tick above 16000 completes the result; a ticker
                // error is forwarded as an error.
                return 
                source.Amb(
                    ticker
                        .Where(data => data.Timestamp > startTime + timeoutTime)
                        .Take(1)
                        .Select(timeout => default(TSource))
                        .Materialize()
                        .Where(type => type.Kind == NotificationKind.OnCompleted || type.Kind == NotificationKind.OnError)
                        .Dematerialize())
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// This method acts like normal TimeoutWithCompletion only that it uses a timestamped
        /// data source and will copy the timestamp of the timed out it.
        /// 
        /// This can be useful for saying I don't have subscribed data but you can use
        /// this timestamp to for example calculate a synchronized timestamp.
        /// </summary>
        public static IObservable<ITimestampedData<TSource>> TimeoutWithTickerTimestamp<TSource>(
            this IObservable<ITimestampedData<TSource>> source,
            IObservable<ITimestampedData> ticker,
            double startTime,
            double timeoutTime)
        {
            return Observable.Create<ITimestampedData<TSource>>(observer =>
            {
                // Unlike the completion overloads, the timeout emits one item holding
                // default(TSource) and the tick's timestamp, then completes through Take(1).
                return 
                source.Amb(
                    ticker
                        .Where(data => data.Timestamp > startTime + timeoutTime)
                        .Take(1)
                        .Select(timeout => TimestampedData.Create(default(TSource), timeout.Timestamp)))
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// This method registers new events on source observable until
        /// ticker observable causes a timestamp to be observed. The first
        /// available timestamp after the call is used to stop any further
        /// events from source observable.
        ///
        /// The resulting observable type have to be of type <see cref="ITimestampedData{T}"/>.
        /// This is for getting both values and world time-stamps.
        /// </summary>
        public static IObservable<ITimestampedData<TSource>> TakeUntilWithTookUntil<TSource>(
            this IObservable<ITimestampedData<TSource>> source,
            IObservable<ITimestampedData> ticker)
        {
            return Observable.Create<ITimestampedData<TSource>>(observer =>
            {
                // Amb picks whichever of source or ticker produces first; if the ticker wins, one
                // default item stamped with its timestamp is emitted and the source is dropped
                // entirely.
                return 
                source.Amb(
                ticker.Take(1).Select(
                    timeout => TimestampedData.Create(default(TSource), timeout.Timestamp)))
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Filter on items equaling true from input observable. If instead use the
        /// <see cref="System.Reactive.Linq.Observable.Where"/> method, which is more flexible,
        /// we get runtime error when we forget to check for the <see cref="TimestampedData"/>.Data
        /// attribute instead of the base values. Furthermore, the Where method may grow larger than
        /// just used for filtering equalness. With this method we get side effect if forgetting
        /// to check for .Data attribute with <see cref="TimestampedData{T}"/> values.
        ///
        /// Usage:
        /// 
        /// This method effectively concatenates Where(e => e.Data == true) on input observable, where 'Data'
        /// is a field/variable from <see cref="TimestampedData{T}"/>. If using <see cref="Observable.Where"/> is
        /// needed directly (say we have <see cref="Tobii.EyeX.Framework.Stream.IGazePointData"/>), simply do
        /// .Select(e => e.Data).Where(e => e == true).
        /// </summary>
        public static IObservable<ITimestampedData<bool>> WhereTrue(
            this IObservable<ITimestampedData<bool>> source)
        {
            return Observable.Create<ITimestampedData<bool>>(
                observer => source.Where(data => data.Data).Subscribe(observer));
        }

        /// <summary>
        /// Passes only true values.
        /// </summary>
        public static IObservable<bool> WhereTrue(
            this IObservable<bool> source)
        {
            return Observable.Create<bool>(
                observer => source.Where(data => data == true).Subscribe(observer));
        }

        /// <summary>
        /// Same as Where with the given predicate.
        /// </summary>
        public static IObservable<TSource> WhereTrue<TSource>(
            this IObservable<TSource> source, Func<TSource, bool> predicate)
        {
            return Observable.Create<TSource>(
                observer => source.Where(predicate).Subscribe(observer));
        }

        /// <summary>
        /// Passes only items whose Data is false.
        /// </summary>
        public static IObservable<ITimestampedData<bool>> WhereFalse(
            this IObservable<ITimestampedData<bool>> source)
        {
            return Observable.Create<ITimestampedData<bool>>(
                observer => source.Where(data => data.Data == false).Subscribe(observer));
        }

        public static IObservable<bool> WhereFalse(
            this IObservable<bool> source)
        {
            return Observable.Create<bool>(
                observer => source.Where(data => data == false).Subscribe(observer));
        }

        /// <summary>
        /// Passes items for which the predicate returns false.
        /// </summary>
        public static IObservable<TSource> WhereFalse<TSource>(
            this IObservable<TSource> source, Func<TSource, bool> predicate)
        {
            return Observable.Create<TSource>(
                observer => source.Where(data => predicate(data) == false).Subscribe(observer));
        }

        /// <summary>
        /// Returns an observable sequence where, for each source element, an element created by the provided function is sent.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="createElementToBePrepended">A transform function to apply to each element which results in an element to be prepended.</param>
        public static IObservable<TSource> PrependForEach<TSource>(this IObservable<TSource> source, Func<TSource, TSource> createElementToBePrepended)
        {
            return Observable.Create<TSource>(observer =>
            {
                // Created per subscription, so subscribers do not share prepended items.
                var output = new Subject<TSource>();

                var mergedSubscription = output.Subscribe(observer);

                // The created element is sent first, then the source element itself.
                Action<TSource> nextAction = data =>
                {
                    output.OnNext(createElementToBePrepended(data));
                    output.OnNext(data);
                };

                var serialDisposable = new SerialDisposable();

                var completionSubscription = source.Subscribe(nextAction,
                                                              observer.OnError,
                                                              observer.OnCompleted);


                serialDisposable.Disposable = completionSubscription;

                // Disposing ends both the source subscription and the link from the subject to the
                // observer.
                return new CompositeDisposable(mergedSubscription, serialDisposable);
            });
        }

        /// <summary>
        /// Returns an observable sequence where, for each source element for which the predicate equals true,
        /// an element created by the provided function is sent.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="predicate">A function that determines whether or not <paramref name="createElementToBePrepended"/> should be called with the current item.</param>
        /// <param name="createElementToBePrepended">A transform function to apply to each element which results in an element to be prepended.</param>
        public static IObservable<TSource> PrependIf<TSource>(this IObservable<TSource> source,
                                                              Func<TSource, bool> predicate,
                                                              Func<TSource, TSource> createElementToBePrepended)
        {
            return Observable.Create<TSource>(observer =>
            {
                var output = new Subject<TSource>();

                var mergedSubscription = output.Subscribe(observer);

                // Every source element is forwarded; matching items are preceded by a created
                // element.
                Action<TSource> nextAction = data =>
                {
                    if (predicate(data))
                    {
                        output.OnNext(createElementToBePrepended(data));
                    }

                    output.OnNext(data);
                };

                var serialDisposable = new SerialDisposable();

                var completionSubscription = source.Subscribe(nextAction,
                                                              observer.OnError,
                                                              observer.OnCompleted);


                serialDisposable.Disposable = completionSubscription;

                return new CompositeDisposable(mergedSubscription, serialDisposable);
            });
        }

        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TOutput">The type of the output.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="select">A transform function to apply to each element.</param>
        /// <param name="shouldBePrepended">A function that determines whether or not <paramref name="createElementToBePrepended"/> should be called with the current item.</param>
        /// <param name="createElementToBePrepended">A transform function to apply to each element which results in an element to be prepended.</param>
        public static IObservable<TOutput> SelectAndPrependIf<TSource, TOutput>(this IObservable<TSource> source,
                                                                               Func<TSource, TOutput> select,
                                                                               Func<TSource, bool> shouldBePrepended,
                                                                               Func<TSource, TOutput> createElementToBePrepended)
        {
            return Observable.Create<TOutput>(observer =>
            {
                var output = new Subject<TOutput>();

                var mergedSubscription = output.Subscribe(observer);

                Action<TSource> nextAction = data =>
                {
                    // The created element always goes out before the selected element of the same
                    // source item.
                    if (shouldBePrepended(data))
                    {
                        output.OnNext(createElementToBePrepended(data));
                    }

                    output.OnNext(select(data));
                };

                var serialDisposable = new SerialDisposable();

                var completionSubscription = source.Subscribe(nextAction,
                                                              observer.OnError,
                                                              observer.OnCompleted);


                serialDisposable.Disposable = completionSubscription;

                return new CompositeDisposable(mergedSubscription, serialDisposable);
            });
        }

        /// <summary>
        /// Takes elements from an observable sequence based on time span:
        /// i.e. item to be added to the queue will first be post-processed by removing
        /// all other items observed earlier/before. Only items having been observed after
        /// last item observed minus the time span will be kept.
        /// </summary>
        public static IObservable<IList<T>> BufferTimestamped<T>(this IObservable<T> source, TimeSpan timeLimit)
            where T : ITimestampedData
        {
            return Observable.Create<IList<T>>(observer =>
            {
                return source
                    .Scan(new T[0],
                        (existingQueue, newItem) =>
                        {
                            // The time limit is passed in milliseconds, matching the Timestamp
                            // scale used by the other timestamp operators.
                            return TimeLimitedQueue.Update(existingQueue, newItem, timeLimit.TotalMilliseconds);
                        })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Base off of Sample:
        /// 
        /// Samples the observable sequence at each interval, producing this sampled-out
        /// sequence. This sampling will "throw" away items on the observable, not sending
        /// these values further. This is a rather restrictive algorithm - true only if the
        /// observable does not produce more than intented with the
        /// <param name="timeLimit">timeLimit</param> as the source filter properties. Use
        /// the more complex <see cref="BufferTimestamped{T}(System.IObservable{T}, TimeSpan)"/>
        /// method for doing more complex operations.
        /// </summary>
        public static IObservable<T> SampleTimestamped<T>(this IObservable<T> source, TimeSpan timeLimit)
            where T : ITimestampedData
        {
            return Observable.Create<T>(
                observer =>
                {
                    // Same rule as the timestamp Throttle: an item passes only when its timestamp
                    // exceeds the last passed one plus the limit, and the first always passes.
                    double lastSampledTimestamp = double.NegativeInfinity;

                    return source
                        .Where(data => data.Timestamp > lastSampledTimestamp + timeLimit.TotalMilliseconds)
                        .Do(data => Interlocked.Exchange(ref lastSampledTimestamp, data.Timestamp))
                        .Subscribe(observer);
                });
        }
    }
}
