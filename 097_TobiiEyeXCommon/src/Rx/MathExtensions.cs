using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    ///   Math extensions for observables, i.e. functions that can be used in combination with 'selected'.
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// Filter a timestamped observable using median filtering. For every new observable value the median of the data
        /// within the timeWindow is calculated, the even value case will round down to the closest data.
        /// </summary>
        /// <param name="timeWindow">The fixed time window the filtering is performed during, given a time window t, the filtering is
        ///                          performed during observables where timestamp \in (t_ i -t,t_ i ]</param>
        /// <returns> An observable of type ITimestampedData<double> containing the median filtered observable.</returns>
        public static IObservable<ITimestampedData<double>> Median(this IObservable<ITimestampedData<double>> source, TimeSpan timeWindow)
        {
            // The window state lives inside Observable.Create, so each subscriber gets its own
            // history and no values are shared between subscriptions.
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Pairs of (value, timestamp), kept sorted ascending by value so the median is a
                // direct index lookup.
                var orderedDataHistory = new List<Tuple<double, double>>();
                var lockObject = new object();
                Func<double, double, double> medianCalculator = (newValue, timeStamp) =>
                {
                    double medianValue;
                    // The lock keeps the sorted order and the window consistent when the source
                    // calls OnNext from several threads.
                    lock (lockObject)
                    {
                        var dataAdded = true;
                        for (var i = 0; i < orderedDataHistory.Count; i++)
                        {
                            // Timestamps are compared against TotalMilliseconds, so the source
                            // timestamps must be in milliseconds. An entry exactly timeWindow old
                            // is kept, which gives the half-open window (t - window, t].
                            if (timeStamp - orderedDataHistory[i].Item2 > timeWindow.TotalMilliseconds)
                            {
                                // Stepping i back after RemoveAt re-examines the element that
                                // shifted into slot i. Without it, the next entry would be skipped
                                // and could stay in the window past its age.
                                orderedDataHistory.RemoveAt(i);
                                i--;
                            }
                            else if (dataAdded && orderedDataHistory[i].Item1 > newValue)
                            {
                                orderedDataHistory.Insert(i, new Tuple<double, double>(newValue, timeStamp));
                                dataAdded = false;
                            }
                        }

                        // If no larger value was found, including when the history was empty, the
                        // new value is the largest and is appended.
                        if (dataAdded)
                        {
                            orderedDataHistory.Add(new Tuple<double, double>(newValue, timeStamp));
                        }

                        // For an even count this picks the lower of the two middle values; it does
                        // not average them. With 4 entries the index is ceil(2) - 1 = 1, and with
                        // 5 entries it is ceil(2.5) - 1 = 2. The new value was just added, so the
                        // count is at least 1 and the index is never negative.
                        var index = (int)Math.Ceiling(orderedDataHistory.Count / 2.0) - 1;

                        medianValue = orderedDataHistory[index].Item1;
                    }
                    return medianValue;
                };

                return (from timeStampedValue in source
                        select
                            new TimestampedData<double>
                            {
                                Data = medianCalculator(timeStampedValue.Data, timeStampedValue.Timestamp),
                                Timestamp = timeStampedValue.Timestamp
                            })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Applies a sliding window standard deviation filter over timestamped data.
        /// </summary>
        /// <param name="source">
        /// The source of timestamped data.
        /// </param>
        /// <param name="timeWindow">
        /// Time window length, i.e. time streamed data will be used as "sliding window".
        /// </param>
        /// <returns>
        /// Timestamped observable with the standard deviation of the signal, based on points within a fixed time window.
        /// </returns>
        public static IObservable<ITimestampedData<double>> StdDev(
            this IObservable<ITimestampedData<double>> source,
            TimeSpan timeWindow)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // This queue is in arrival order, so stale entries are always at the front.
                // Timestamps are assumed to be non-decreasing.
                var timeOrderedDataQueue = new Queue<Tuple<double, double>>();
                var lockObject = new object();

                // Welford running state: lastMean is the window mean, sq is the sum of squared
                // deviations, and n is the window size.
                double lastMean = 0;
                double sq = 0;
                int n = 0;
                Func<double, double, double> stdDevCalculator = (newValue, timeStamp) =>
                {
                    double stdDev;
                    lock (lockObject)
                    {
                        // Expiry again uses milliseconds, with the same (t - window, t] rule as
                        // Median. Checking n > 0 keeps Peek from being called on an empty queue.
                        while (n > 0 && timeStamp - timeOrderedDataQueue.Peek().Item2 > timeWindow.TotalMilliseconds)
                        {
                            double popedValue = timeOrderedDataQueue.Dequeue().Item1;
                            if (n > 1)
                            {
                                // This reverses one Welford step, removing a value from the mean
                                // and the squared sum without rescanning the window. With values 2
                                // and 4 the mean is 3 and sq is 2. Removing 2 gives a mean of (2*3
                                // - 2)/1 = 4, and sq -= (2-3)*(2-4) leaves 0.
                                double oldLastMean = (n * lastMean - popedValue) / (n - 1);
                                sq -= (popedValue - lastMean) * (popedValue - oldLastMean);
                                lastMean = oldLastMean;

                                --n;
                            }
                            else
                            {
                                // Removing the last value resets the state exactly, so rounding
                                // drift does not carry over into an empty window.
                                lastMean = 0;
                                sq = 0;
                                n = 0;
                            }
                        }

                        timeOrderedDataQueue.Enqueue(new Tuple<double, double>(newValue, timeStamp));

                        ++n;
                        // This is a forward Welford update. Adding 4 to the single value 2 gives n
                        // = 2, a mean of 3, and sq += (4-2)*(4-3) = 2.
                        double lastRunningAverage = lastMean + (newValue - lastMean) / n;
                        sq = sq + (newValue - lastMean) * (newValue - lastRunningAverage);
                        lastMean = lastRunningAverage;

                        // Sample deviation with an n - 1 divisor. With 2 and 4 the result is
                        // sqrt(2/1), about 1.414. With a single value sq is 0, so the output is 0.
                        stdDev = n > 1 ? MathHelper.Sqrt(sq / (n - 1)) : sq;
                    }

                    return stdDev;
                };

                return (from timeStampedValue in source
                        select
                            new TimestampedData<double>
                            {
                                Data = stdDevCalculator(timeStampedValue.Data, timeStampedValue.Timestamp),
                                Timestamp = timeStampedValue.Timestamp
                            })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Applies a sliding window MAD filter over gaussian timestamped data.
        /// </summary>
        /// <param name="source">
        /// The source of timestamped data.
        /// </param>
        /// <param name="timeWindow">
        /// Time window length, i.e. timestamped data will be used as sliding "window".
        /// </param>
        /// <returns>
        /// Timestamped observable with the MAD of the signal, based on points within a fixed time window, 
        /// adjusted for gaussian distributions.
        /// </returns>
        public static IObservable<ITimestampedData<double>> MadOfGaussian(
            this IObservable<ITimestampedData<double>> source,
            TimeSpan timeWindow)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // This ordered history and its median logic match Median exactly.
                var orderedDataHistory = new List<Tuple<double, double>>();
                var lockObject = new object();

                //updates ordered history and returns new median
                Func<double, double, double> medianCalculator = (newValue, timeStamp) =>
                {
                    double medianValue;
                    lock (lockObject)
                    {
                        var dataAdded = true;
                        for (var i = 0; i < orderedDataHistory.Count; i++)
                        {
                            if (timeStamp - orderedDataHistory[i].Item2 > timeWindow.TotalMilliseconds)
                            {
                                orderedDataHistory.RemoveAt(i);
                                i--;
                            }
                            else if (dataAdded && orderedDataHistory[i].Item1 > newValue)
                            {
                                orderedDataHistory.Insert(i, new Tuple<double, double>(newValue, timeStamp));
                                dataAdded = false;
                            }
                        }

                        if (dataAdded)
                        {
                            orderedDataHistory.Add(new Tuple<double, double>(newValue, timeStamp));
                        }

                        var index = (int)Math.Ceiling(orderedDataHistory.Count / 2.0) - 1;

                        medianValue = orderedDataHistory[index].Item1;
                    }
                    return medianValue;
                };

                // The MAD is the median of the absolute deviations from the current median, using
                // the same lower-middle index rule. The factor 1.4826 scales it to match a
                // standard deviation for normally distributed data. For values 1, 2, 9 the median
                // is 2, the deviations are 1, 0, 7, the lower-middle deviation is 1, and the
                // result is 1.4826.
                Func<double, double> madCalculator = (median) =>
                {
                    double mad;

                    lock (lockObject)
                    {
                        // OrderBy produces a sorted copy, so orderedDataHistory keeps its order by
                        // value for the next median.
                        var index = (int)Math.Ceiling(orderedDataHistory.Count / 2.0) - 1;

                        mad =
                            1.4826 *
                            Math.Abs(orderedDataHistory.OrderBy(data => Math.Abs(data.Item1 - median))
                                .ElementAt(index).Item1 - median);
                    }

                    return mad;
                };

                Func<double, double, double> getMad = (newValue, timeStamp) =>
                {
                    // The median must be computed first, because that call also adds the new value
                    // and removes expired ones.
                    var median = medianCalculator(newValue, timeStamp);
                    return madCalculator(median);
                };

                return (from timeStampedValue in source
                        select
                            new TimestampedData<double>
                            {
                                Data = getMad(timeStampedValue.Data, timeStampedValue.Timestamp),
                                Timestamp = timeStampedValue.Timestamp
                            })
                    .Subscribe(observer);
            });
        }


        /// <summary>
        ///     Applies a sliding window average filter over timestamped data.
        /// </summary>
        /// <param name="source">
        ///     The source of timestamped data.
        /// </param>
        /// <param name="timeWindow">
        ///     Time length of the running average window.
        /// </param>
        /// <returns>
        ///     Observable with running running average for the observable.
        /// </returns>
        public static IObservable<double> RunningAverage(
            this IObservable<ITimestampedData<double>> source,
            double timeWindow)
        {
            // Here timeWindow is a raw double in the same units as Timestamp, with no millisecond
            // conversion.
            return Observable.Create<double>(observer =>
            {
                var dataHistory = new List<ITimestampedData<double>>();
                var lockObject = new object();

                Func<ITimestampedData<double>, double> getAverage = newValue =>
                {
                    double dataSum;
                    lock (lockObject)
                    {
                        // This scans the whole list rather than stopping at the first fresh entry,
                        // so out-of-order timestamps are still expired individually.
                        for (var i = 0; i < dataHistory.Count; i++)
                        {
                            if (newValue.Timestamp - dataHistory[i].Timestamp > timeWindow)
                            {
                                dataHistory.RemoveAt(i);
                                i--;
                            }
                        }

                        // The new value is added after expiry, so the list is never empty and the
                        // division below never divides by zero.
                        dataHistory.Add(newValue);

                        dataSum = dataHistory
                                      .Select(timeStampedValue => timeStampedValue.Data)
                                      .Aggregate<double, double>(0, (current, newVector) => current + newVector) /
                                  dataHistory.Count;
                    }
                    return dataSum;
                };

                return source.Select(getAverage)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        ///     Applies a sliding window average filter over timestamped vector data. Returns the lenght of the new vector.
        /// </summary>
        /// <param name="source">
        ///     The source of timestamped data.
        /// </param>
        /// <param name="timeWindow">
        ///     Time length of the running average window.
        /// </param>
        /// <returns>
        ///     Observable with running average for the vector length of the observable.
        /// </returns>
        public static IObservable<double> RunningAverage(
            this IObservable<ITimestampedData<Vector2>> source,
            double timeWindow)
        {
            return Observable.Create<double>(observer =>
            {
                var dataHistory = new List<ITimestampedData<Vector2>>();
                var lockObject = new object();

                Func<ITimestampedData<Vector2>, double> getAverage = newValue =>
                {
                    double maxDiff;
                    
                    lock (lockObject)
                    {
                        for (int i = 0; i < dataHistory.Count; i++)
                        {
                            if (newValue.Timestamp - dataHistory[i].Timestamp > timeWindow)
                            {
                                dataHistory.RemoveAt(i);
                                i--;
                            }
                        }

                        dataHistory.Add(newValue);

                        // This averages the vectors before taking the length; it is not an average
                        // of their lengths. Opposite vectors cancel, so (1,0) and (-1,0) give 0.
                        var vectors = dataHistory.Select(timeStampedValue => timeStampedValue.Data);
                        
                        Vector2 vectorSum;
                        vectorSum = new Vector2();
                        vectorSum = vectors.Aggregate(vectorSum, (current, newVector) => current + newVector);

                        maxDiff = vectorSum.Length() / dataHistory.Count;
                    }

                    return maxDiff;
                };

                return source.Select(getAverage)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialValue">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<double> SmoothExponentially(this IObservable<double> source, double initialValue, double alfa)
        {
            // The seed is never emitted. The first output is already blended: with an initial
            // value of 0, alfa 0.25 and an input of 8, it is 2. An alfa of 1 passes input through
            // unchanged, and an alfa of 0 repeats the seed forever.
            return Observable.Create<double>(observer =>
                source.Scan(initialValue, (accumulate, value) => accumulate * (1 - alfa) + value * alfa)
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialValueFunc">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<double> SmoothExponentially(this IObservable<double> source, Func<double> initialValueFunc, double alfa)
        {
            // initialValueFunc runs once per subscription, at subscribe time, so each subscriber
            // can start from a fresh seed.
            return Observable.Create<double>(observer =>
                source.Scan(initialValueFunc(), (accumulate, value) => accumulate * (1 - alfa) + value * alfa)
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialCoordinate">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<System.Windows.Point> SmoothExponentially(this IObservable<System.Windows.Point> source, System.Windows.Point initialCoordinate, double alfa)
        {
            // X and Y are smoothed independently with the same alfa.
            return Observable.Create<System.Windows.Point>(observer =>
                source.Scan(initialCoordinate, (accumulate, coordinate) => new System.Windows.Point(accumulate.X * (1 - alfa) + coordinate.X * alfa, accumulate.Y * (1 - alfa) + coordinate.Y * alfa))
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialCoordinateFunc">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<System.Windows.Point> SmoothExponentially(this IObservable<System.Windows.Point> source, Func<System.Windows.Point> initialCoordinateFunc, double alfa)
        {
            // The seed function is called once for each subscriber, when it subscribes.
            return Observable.Create<System.Windows.Point>(observer =>
                source.Scan(initialCoordinateFunc(), (accumulate, coordinate) => new System.Windows.Point(accumulate.X * (1 - alfa) + coordinate.X * alfa, accumulate.Y * (1 - alfa) + coordinate.Y * alfa))
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialCoordinate">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<Vector2> SmoothExponentially(this IObservable<Vector2> source, Vector2 initialCoordinate, double alfa)
        {
            return Observable.Create<Vector2>(observer =>
                source.Scan(initialCoordinate, (accumulate, coordinate) => new Vector2(accumulate.X * (1 - alfa) + coordinate.X * alfa, accumulate.Y * (1 - alfa) + coordinate.Y * alfa))
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialCoordinateFunc">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<Vector2> SmoothExponentially(this IObservable<Vector2> source, Func<Vector2> initialCoordinateFunc, double alfa)
        {
            return Observable.Create<Vector2>(observer =>
                source.Scan(initialCoordinateFunc(), (accumulate, coordinate) => new Vector2(accumulate.X * (1 - alfa) + coordinate.X * alfa, accumulate.Y * (1 - alfa) + coordinate.Y * alfa))
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialVector">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<ITimestampedData<Vector2>> SmoothExponentially(this IObservable<ITimestampedData<Vector2>> source, ITimestampedData<Vector2> initialVector, double alfa)
        {
            // Each output carries the timestamp of the latest input, so the timestamp of
            // initialVector never appears in the output.
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
                source.Scan(initialVector, (accumulate, vector) =>
                    new TimestampedData<Vector2>
                    {
                        Data = new Vector2(accumulate.Data.X * (1 - alfa) + vector.Data.X * alfa, accumulate.Data.Y * (1 - alfa) + vector.Data.Y * alfa),
                        Timestamp = vector.Timestamp
                    })
                    .Subscribe(observer));
        }

        /// <summary>
        /// Simple Exponential smoothing filter
        /// </summary>
        /// <param name="initialVectorFunc">Is not included in the output of the sequence. Can be compared
        ///  to an 'Any' predicate where the first observable will be automatically ignored.</param>
        public static IObservable<ITimestampedData<Vector2>> SmoothExponentially(this IObservable<ITimestampedData<Vector2>> source, Func<ITimestampedData<Vector2>> initialVectorFunc, double alfa)
        {
            // initialVectorFunc is called once per subscription. Only the Data of its result is
            // used.
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
                source.Scan(initialVectorFunc(), (accumulate, vector) =>
                    new TimestampedData<Vector2>
                    {
                        Data = new Vector2(accumulate.Data.X * (1 - alfa) + vector.Data.X * alfa, accumulate.Data.Y * (1 - alfa) + vector.Data.Y * alfa),
                        Timestamp = vector.Timestamp
                    })
                    .Subscribe(observer));
        }
    }
}
