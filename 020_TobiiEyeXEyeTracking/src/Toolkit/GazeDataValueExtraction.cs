using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.EyeTracking.Toolkit
{
    public static class GazeDataValueExtraction
    {
        /// <summary>
        /// Index of the older sample in each two-item window produced by Buffer(2, 1) in
        /// GetAngleDistanceAndTimeDiff.
        /// </summary>
        private static int last = 0;
        /// <summary>
        /// Index of the newer sample in that window. The time difference is current minus last, so
        /// swapping these values flips its sign.
        /// </summary>
        private static int current = 1;

        /// <summary>
        /// Outputs the 3D point between eyes in GDI+ coordinates [mm], relative to the center of the screen
        /// </summary>
        /// <param name="data">The EyeInfoData</param>
        /// <returns>Point midway between eyes</returns>                                              
        public static Vector3 ToCombinedEyePoint(this EyeInfoData data)
        {
            // Only eyes that are both configured and have gaze count. With one eye, that eye's
            // position stands in for the midpoint.
            switch (data.ConfiguredEyesWithGaze)
            {
                case EyeConfiguration.Both:
                    return (data.Left.EyePositionFromScreenCenterMM + data.Right.EyePositionFromScreenCenterMM) * 0.5;
                case EyeConfiguration.Left:
                    return data.Left.EyePositionFromScreenCenterMM;
                case EyeConfiguration.Right:
                    return data.Right.EyePositionFromScreenCenterMM;
                case EyeConfiguration.None:
                default:
                    // A NaN vector rather than an exception, so downstream arithmetic turns NaN
                    // instead of breaking the stream.
                    return new Vector3(Double.NaN);
            }
        }

        /// <summary>
        /// Outputs the screen distance from the user's eyes in [mm].
        /// Will calculate the mid point of left and right eyes in case both are found.
        /// Will output NaN in case both eyes are missing,
        /// </summary>
        /// <param name="data">The EyeInfoData</param>
        /// <returns>Eye screen distance in [mm]</returns>
        public static double EyeScreenDistance(this EyeInfoData data)
        {
            // Same eye selection as ToCombinedEyePoint. Only the Z component (depth from the
            // screen plane) is used.
            switch (data.ConfiguredEyesWithGaze)
            {
                case EyeConfiguration.Both:
                    return (data.Left.EyePositionFromScreenCenterMM.Z + data.Right.EyePositionFromScreenCenterMM.Z) * 0.5;
                case EyeConfiguration.Left:
                    return data.Left.EyePositionFromScreenCenterMM.Z;
                case EyeConfiguration.Right:
                    return data.Right.EyePositionFromScreenCenterMM.Z;
                case EyeConfiguration.None:
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Outputs the angle between two screen points as seen from the eye position in [rad]
        /// </summary>
        /// <param name="eyePos">System of reference in eye space</param>
        /// <param name="screenPos1">Screen point 1 in screen space [mm]</param>
        /// <param name="screenPos2">Screen point 2 in screen space [mm]</param>
        /// <returns>Angle between both screen points in [rad]</returns>
        public static double AngleBetweenTwoScreenPoints(Vector3 eyePos, Vector2 screenPos1, Vector2 screenPos2)
        {
            // Screen X and Y are negated before subtracting, so each vector runs from the screen
            // point to the eye in the eye's frame. For example, an eye at (0, 0, 600) and the
            // screen point (10, 0) give vec2 = (10, 0, 600).
            Vector3 vec1 = eyePos - new Vector3(-screenPos1.X, -screenPos1.Y, 0.0);
            Vector3 vec2 = eyePos - new Vector3(-screenPos2.X, -screenPos2.Y, 0.0);

            // Normalised dot product, then arccos. For an eye at (0, 0, 600) and points (0, 0) and
            // (10, 0), cos = 360000 / (600 * 600.083) ≈ 0.99986, giving about 0.0167 rad. A
            // zero-length vector or NaN input gives NaN.
            return MathHelper.Acos(Vector3.Dot(vec1, vec2) / (vec1.Length() * vec2.Length()));
        }
        
        /// <summary>
        /// Replays the angle between two subsequent gaze datums in [rad]. 
        /// If a gaze datum is invalid it will be dropped so it will calculate the angle between
        /// two consecutive valid gaze datums. Also outputs the time between the two gaze datums
        /// </summary>
        /// <param name="source">Sequence of gaze data</param>
        /// <returns>Angular distances in [rad]</returns>
        public static IObservable<ITimestampedData<Tuple<double, double, double>>> GetAngleDistanceAndTimeDiff(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            // Each subscriber gets its own chain over the source, so two subscribers run two
            // separate Buffer windows.
            return Observable.Create<ITimestampedData<Tuple<double, double, double>>>(observer =>
            {
                return source
                    .Select(data =>
                    {
                        // Precomputes per-sample values so each sample's values are computed once
                        // per window it appears in, and the pair can be averaged.
                        return new
                        {
                            combinedEyePoint = data.Data.ToCombinedEyePoint(),
                            combinedGazePoint = GazePointCalculator.ToCombinedGazePoint(data.Data),
                            eyeScreenDistance = data.Data.EyeScreenDistance(),
                            data.Timestamp
                        };
                    })
                    .Buffer(2, 1)
                    .Where(data => data.Count == 2)
                    .Select(data => new TimestampedData<Tuple<double, double, double>>
                    {
                        Data = new Tuple<double, double, double>(
                            AngleBetweenTwoScreenPoints(
                                0.5 * (data[last].combinedEyePoint + data[current].combinedEyePoint),
                            data[last].combinedGazePoint, data[current].combinedGazePoint),
                            0.5 * (data[last].eyeScreenDistance + data[current].eyeScreenDistance),
                            data[current].Timestamp - data[last].Timestamp),
                        Timestamp = data[current].Timestamp
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Calculates screen-space lengths from angular distance and distance to screen.
        /// </summary>
        /// <param name="source">Sequence of angles and distances</param>
        /// <returns>Sequence of size in [mm]</returns>
        public static IObservable<ITimestampedData<double>> ScreenLengthFromAngleAndDistance(this IObservable<ITimestampedData<Tuple<double, double>>> source)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Chord length subtended by the angle at the given distance: 2·d·tan(a/2). For
                // 0.0167 rad at 600 mm this is 2 · 600 · tan(0.00833) ≈ 10 mm, matching the point
                // spacing in the example above.
                var helper = (Func<double, double, double>)((angle, distance) => 2.0 * distance * MathHelper.Tan(angle / 2.0));

                return source
                    .Select(data => new TimestampedData<double> { Data = helper(data.Data.Item1, data.Data.Item2), Timestamp = data.Timestamp })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Calculates angular speed in [rad/ms] from angular distance in [rad] and time in [ms].
        /// </summary>
        /// <param name="source">Sequence of angles and times</param>
        /// <returns>Sequence of angular speeds in [rad/ms]</returns>
        public static IObservable<ITimestampedData<double>> AngularSpeedFromAngleAndTime(this IObservable<ITimestampedData<Tuple<double, double>>> source)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Item1 / Item2 with no guard. A zero time difference gives infinity, or NaN if
                // the angle is also zero.
                return source
                    .Select(data => new TimestampedData<double> { Data = data.Data.Item1 / data.Data.Item2, Timestamp = data.Timestamp })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Sequence of unit transform from [rad] to [degrees].
        /// </summary>
        /// <param name="source">Sequence of radians</param>
        /// <returns>Sequence of degrees</returns>
        public static IObservable<double> RadiansToDegrees(this IObservable<double> source)
        {
            return Observable.Create<double>(observer =>
            {
                return source
                    .Select(data => data * 180.0 / Math.PI)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Calculates the noise size in mm for sequences of gaze data
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <returns>Observable</returns>
        public static IObservable<ITimestampedData<double>> NoiseSizeMm(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            // The default window is 375 ms.
            return source.NoiseSizeMm(TimeSpan.FromMilliseconds(375));
        }

        /// <summary>
        /// Calculates the noise size in mm for sequences of gaze data
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <param name="timeWindowForNoiseMeasurement">Time over which the noise shall be evaluated</param>
        /// <returns>Observable</returns>
        public static IObservable<ITimestampedData<double>> NoiseSizeMm(this IObservable<ITimestampedData<EyeInfoData>> source, TimeSpan timeWindowForNoiseMeasurement)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Only valid samples enter the pair chain, so an invalid sample is skipped and the
                // angle is taken between the surrounding valid samples.
                var medianSize = 
                    source
                        .Where(point => point.Data.IsValid())
                        .GetAngleDistanceAndTimeDiff()
                        .Select(data =>
                        {
                            return new TimestampedData<Tuple<double, double>>
                            {
                                Data = Tuple.Create(data.Data.Item1, data.Data.Item2),
                                Timestamp = data.Timestamp
                            };
                        })
                        .ScreenLengthFromAngleAndDistance()
                        .StdDev(timeWindowForNoiseMeasurement);
                
                // Each invalid sample yields NaN immediately, so consumers see gaps in time order
                // alongside the valid measurements.
                var whenInvalid = source
                        .Where(point => !point.Data.IsValid())
                        .Select(data => { return new TimestampedData<double> { Data = double.NaN, Timestamp = data.Timestamp }; });

                // Reports three standard deviations of the per-step screen length as the noise
                // size. The two branches interleave by arrival, not by timestamp.
                return Observable.Merge(
                        medianSize
                            .Transform(median => { return 3.0 * median; })
                        ,
                        whenInvalid
                        ).Subscribe(observer);
            });
        }

        /// <summary>
        /// Checks if context is inside a saccade. See HasSaccadeSpeed for further details regarding parameters.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <returns>Observable</returns>
        public static IObservable<ITimestampedData<bool>> InSaccade(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
            {
                return source
                    .HasSaccadeSpeed()
                    .Transform(data => { return data.Item1; })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Finds saccades in gaze data. See remarks for some general notes on saccades.
        /// 
        /// A saccade is a rapid movement of the eyes from one fixation state to the next. The eyes make
        /// anywhere from 2 to 4 saccades in one second.
        /// See (http://en.wikipedia.org/wiki/Eye_movement#Eye_fixation) for more details.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <returns>Sequence of speed limit and raw measured angular speed</returns>
        public static IObservable<ITimestampedData<Tuple<bool, double, double>>> HasSaccadeSpeed(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            // Defaults: a 245 ms noise window, a long window of 4 × 245 = 980 ms, a floor of 0.1 ·
            // 2π ≈ 0.628 rad/s, and a noise factor of 3.5.
            return source.HasSaccadeSpeed(TimeSpan.FromMilliseconds(245), 4.0, 0.1 * (2.0 * Math.PI), 3.5);
        }

        /// <summary>
        /// Finds saccades in gaze data. See remarks for some general notes on saccades.
        /// 
        /// A saccade is a rapid movement of the eyes from one fixation state to the next. The eyes make
        /// anywhere from 2 to 4 saccades in one second.
        /// See (http://en.wikipedia.org/wiki/Eye_movement#Eye_fixation) for more details on saccades.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <param name="timeWindowForNoiseMeasurement">Determines time window over which noise speed sizes are evaluated</param>
        /// <param name="longMedianFactor">Determines the time window for the long median to be calculated. Will be muliplied by timeWindowForNoiseMeasurement.</param>
        /// <param name="minSpeedForSaccade">Will reject all saccades with lower speed. Value given in radians per second</param>
        /// <param name="noiseLimitFactor">Will reject all saccades below this factor multiplied times the noise speed (3.5 default, 3 is fine for delicate data, 4 for noisy data)</param>
        /// <returns>Sequence of speed limit and raw measured angular speed</returns>
        public static IObservable<ITimestampedData<Tuple<bool, double, double>>> HasSaccadeSpeed(this IObservable<ITimestampedData<EyeInfoData>> source, TimeSpan timeWindowForNoiseMeasurement, double longMedianFactor, double minSpeedForSaccade, double noiseLimitFactor)
        {
            return Observable.Create<ITimestampedData<Tuple<bool, double, double>>>(observer =>
            {
                // The speeds downstream are in rad/ms, so the floor is converted: 0.628 rad/s
                // becomes about 0.000628 rad/ms.
                double minSpeedForSaccadePerMs = minSpeedForSaccade / 1000.0;

                // Invalid samples always report "no saccade", with NaN for both the limit and the
                // speed.
                var whenInvalid = source
                        .Where(point => !point.Data.IsValid())
                        .Select(data => { return new TimestampedData<Tuple<bool, double, double>> { Data = Tuple.Create(false, double.NaN, double.NaN), Timestamp = data.Timestamp }; });

                return Observable.Merge(
                    source
                        .Where(point => point.Data.IsValid())
                        .AngularSpeedWithMedianAngularSizeAndTimeDiff(timeWindowForNoiseMeasurement, longMedianFactor)
                        .Select(data =>
                        {
                            return new
                            {
                                speed = data.Data.Item1,
                                speedStdDev = data.Data.Item2,
                                timeDiff = MathHelper.Min(data.Data.Item3, 33.0), // limit time difference accepted to at most 33ms
                                data.Timestamp
                            };
                        })
                        .Select(data => new {
                            speed = data.speed,
                            timestamp = data.Timestamp,
                            speedLimit = MathHelper.Max(data.speedStdDev * noiseLimitFactor / data.timeDiff, minSpeedForSaccadePerMs)
                        })
                        .Select(data => { return new TimestampedData<Tuple<bool, double, double>> { Data = Tuple.Create((data.speed > data.speedLimit), data.speedLimit, data.speed), Timestamp = data.timestamp }; }),
                    whenInvalid
                ).Subscribe(observer);
            });
        }


        /// <summary>
        /// Checks if context is inside a fixation area. See HasFixationSpeed for more details.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <returns>Observable</returns>
        public static IObservable<ITimestampedData<bool>> InFixation(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
            {
                return source
                    .HasFixationSpeed()
                    .Transform(data => data.Item1)
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Finds fixations in gaze data. A fixation area is calculated using speed limits. Everything below the speed limits is fixation, while everything over is
        /// saccade. Speed limits are calculated using noise level and dynamic calibration for speed (taking correlation of movement speed and angular size from calibration
        /// into account).
        /// 
        /// A fixation is the maintaining of the visual gaze on a single location.
        /// See (http://en.wikipedia.org/wiki/Eye_movement#Eye_fixation) for more details on fixations.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <returns>Sequence of speed limit and raw measured angular speed</returns>
        public static IObservable<ITimestampedData<Tuple<bool, double, double>>> HasFixationSpeed(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            // Defaults: a 245 ms window, a long factor of 4, a max of 81° ≈ 1.414 rad/s, a min of
            // 0.1 · 2π ≈ 0.628 rad/s, a soft factor of 3.5 and a hard factor of 5.
            return source.HasFixationSpeed(TimeSpan.FromMilliseconds(245), 4.0, 81 * Math.PI / 180.0, 0.1 * (2.0 * Math.PI), 3.5, 5.0);
        }

        /// <summary>
        /// Finds fixations in gaze data. A fixation area is calculated using speed limits. Everything below the speed limits is fixation, while everything over is
        /// saccade. Speed limits are calculated using noise level and dynamic calibration for speed (taking correlation of movement speed and angular size from calibration
        /// into account).
        /// 
        /// A fixation is the maintaining of the visual gaze on a single location.
        /// See (http://en.wikipedia.org/wiki/Eye_movement#Eye_fixation) for more details on fixations.
        /// </summary>
        /// <param name="source">The IEyeXDataProvider with eyeInfoData subscription</param>
        /// <param name="timeWindowForNoiseMeasurement">Determines time window over which noise speed sizes are evaluated</param>
        /// <param name="longMedianFactor">Determines the time window for the long median to be calculated. Will be muliplied by timeWindowForNoiseMeasurement.</param>
        /// <param name="speedLimitMax">Value given in radians per second</param>
        /// <param name="speedLimitMin">Value given in radians per second</param>
        /// <param name="softNoiseLimitFactor">Will reject all speed limits above this factor multiplied times the noise speed (3.5 default, 3 is fine for delicate data, 4 for noisy data)</param>
        /// <param name="hardNoiseLimitFactor">Will reject all speeds at or above this factor multiplied times the noise speed</param>
        /// <returns>Sequence of speed limit and raw measured angular speed</returns>
        public static IObservable<ITimestampedData<Tuple<bool, double, double>>> HasFixationSpeed(this IObservable<ITimestampedData<EyeInfoData>> source, TimeSpan timeWindowForNoiseMeasurement, double longMedianFactor, double speedLimitMax, double speedLimitMin, double softNoiseLimitFactor, double hardNoiseLimitFactor)
        {
            return Observable.Create<ITimestampedData<Tuple<bool, double, double>>>(observer =>
            {
                // Both limits are converted to rad/ms to match the speeds: about 0.001414 and
                // 0.000628.
                double speedLimitMaxPerMs = speedLimitMax / 1000.0;
                double speedLimitMinPerMs = speedLimitMin / 1000.0;

                // Invalid samples always report "no fixation", with NaN for both the limit and the
                // speed.
                var whenInvalid = source
                       .Where(point => !point.Data.IsValid())
                       .Select(data => { return new TimestampedData<Tuple<bool, double, double>> { Data = Tuple.Create(false, double.NaN, double.NaN), Timestamp = data.Timestamp }; });

                return Observable.Merge(
                    source
                        .Where(point => point.Data.IsValid())
                        .AngularSpeedWithMedianAngularSizeAndTimeDiff(timeWindowForNoiseMeasurement, longMedianFactor)
                        .Select(data =>
                        {
                            // The time difference is capped at 33 ms here for the limit
                            // calculation. The speed has already been computed with the same cap
                            // upstream.
                            return new
                            {
                                speed = data.Data.Item1,
                                sizeStdDev = data.Data.Item2,
                                timeDiff = MathHelper.Min(data.Data.Item3, 33.0), // limit time difference accepted to at most 33ms
                                data.Timestamp
                            };
                        })
                        .Select(data => new {
                            speed = data.speed,
                            timestamp = data.Timestamp,
                            speedLimit =
                            data.sizeStdDev * softNoiseLimitFactor / data.timeDiff < speedLimitMaxPerMs ? // if soft limit is below max then leave it
                                data.speed < data.sizeStdDev * hardNoiseLimitFactor / data.timeDiff ? // else if speed is below hard limit then calculate speed limit
                                data.sizeStdDev * softNoiseLimitFactor / data.timeDiff < speedLimitMinPerMs ? // and if speed limit is below min then use soft limit
                                speedLimitMinPerMs : // then use speedLimitMin
                                data.sizeStdDev * softNoiseLimitFactor / data.timeDiff // else use soft noise limit
                                : double.NegativeInfinity // else bail no fixation
                                : data.speed < speedLimitMaxPerMs ? // when speed is below hard noise limit but soft noise limit is above max limit tests if speed is max limit then ok
                                speedLimitMaxPerMs // use it to catch these cases
                                : double.NegativeInfinity // else bail no fixation
                        })
                        .Select(data => { return new TimestampedData<Tuple<bool, double, double>> { Data = Tuple.Create((data.speed < data.speedLimit), data.speedLimit, data.speed), Timestamp = data.timestamp }; }),
                    whenInvalid
                ).Subscribe(observer);
            });
        }

        /// <summary>
        /// Sequence of angular speed in rad/ms and time difference, recalculated from angular sizes and times.
        /// </summary>
        /// <param name="source">Sequence of gaze data</param>
        /// <param name="timeWindowForMedian">Time window for measurment</param>
        /// <param name="longMedianFactor">Time window for long median will be multiplied with timeWindowForMedian</param>
        /// <returns>Sequence of angular speeds in [rad/ms], its standard deviations over timeWindowForMedian in [rad/ms] and time difference in [ms]</returns>
        public static IObservable<ITimestampedData<Tuple<double, double, double>>> AngularSpeedWithMedianAngularSizeAndTimeDiff(this IObservable<ITimestampedData<EyeInfoData>> source, TimeSpan timeWindowForMedian, double longMedianFactor)
        {
            return Observable.Create<ITimestampedData<Tuple<double, double, double>>>(observer =>
            {
                // Each item carries the speed (angle divided by the time capped at 33 ms), the raw
                // angle, and the uncapped time difference. With the cap, a 100 ms gap is treated
                // as 33 ms, so the speed after a long gap is overstated rather than diluted.
                var speeds =
                    source
                        .GetAngleDistanceAndTimeDiff()
                        .Select(data =>
                        {
                            return TimestampedData.Create(
                                // limit time difference accepted to at most 33ms
                                data.Data.Item1 / MathHelper.Min(data.Data.Item3, 33.0),
                                data.Data.Item1, // angle
                                data.Data.Item3, // time diff
                                data.Timestamp
                                );
                        });

                // The short-window deviation is taken over angles, not speeds, despite the name.
                var medianSizes = speeds
                        .Transform(data => { return data.Item2; })
                        .StdDev(timeWindowForMedian);

                // Long window is timeWindowForMedian × longMedianFactor, e.g. 245 ms × 4 = 980 ms.
                var longMedianSizes = speeds
                        .Transform(data => { return data.Item2; })
                        .StdDev(TimeSpan.FromMilliseconds(timeWindowForMedian.TotalMilliseconds * longMedianFactor));

                // Zip pairs items by position. Its output stays aligned only while each StdDev
                // stream emits exactly one value per speed item. Each of the three branches also
                // subscribes to the source separately.
                return speeds.Zip(medianSizes, longMedianSizes,
                    (speed, medianSize, longMedianSize) =>
                    {
                        return TimestampedData.Create(
                            speed.Data.Item1, // speed
                            medianSize.Data < longMedianSize.Data ? // if median is below long median...
                                longMedianSize.Data // ...use it (to be more robust in calculations)
                                : medianSize.Data, // else use median size
                            speed.Data.Item3, // time diff
                            speed.Timestamp
                            );
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Calculates framerate in Hz=s^-1. Averages framerate over timeWindow, so configure it wisely.
        /// </summary>
        /// <param name="source">The IGazeDataSource</param>
        /// <param name="timeWindow">Averaging timeWindow</param>
        /// <returns>Framerate</returns>
        public static IObservable<ITimestampedData<double>> Framerate(this IObservable<ITimestampedData> source, TimeSpan timeWindow)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Timestamps in ms kept per subscription, oldest first. The lock guards it because
                // samples may arrive on different threads.
                var dataHistory = new List<double>();
                var lockObject = new Object();

                var framerateCalculator = (Func<double, double>)((double newTimestamp) =>
                {
                    double framerate = 0.0;
                    lock (lockObject)
                    {
                        for (int i = 0; i < dataHistory.Count; i++)
                        {
                            // Drops entries older than the window. The --i keeps the index on the
                            // element that shifted into the removed slot.
                            if (newTimestamp - dataHistory[i] > timeWindow.TotalMilliseconds)
                            {
                                dataHistory.RemoveAt(i);
                                --i;
                            }
                        }

                        dataHistory.Add(newTimestamp);

                        // Counts intervals over the covered span: 31 timestamps spanning 500 ms
                        // give 1000 · 30 / 500 = 60 Hz. Duplicate first and last timestamps make
                        // the span zero and the result infinite.
                        if (dataHistory.Count > 1)
                            framerate = 1000.0 * (dataHistory.Count - 1) / (dataHistory.Last() - dataHistory.First());
                        else if (dataHistory.Count > 0)
                            framerate = 1000.0 / timeWindow.TotalMilliseconds;
                    }
                    return framerate;
                });

                return source.Select(data => new TimestampedData<double> { Data = framerateCalculator(data.Timestamp), Timestamp = data.Timestamp }).Subscribe(observer);
            });
        }

        /// <summary>
        /// Calculates a quality score for data sequence. The score is a value in the range of [0.0, 1.0], where 1.0 is the best data quality.
        /// The score improves by raising the input sensitivity by using binoculat tracking only, a flat framerate with no dips, closer distance
        /// to the screen and OS power settings. Those parameters can be automatically decreased, when sensitivity is too high or when their
        /// conditions are too weak. The estimation might become unrealiable then.
        /// </summary>
        /// <param name="source">Source of gaze data</param>
        /// <param name="nominalFramerate">The framerate the Stream Engine configuration used is aiming at in Hz (e.g. 30Hz or 60Hz, not 90Hz or 100Hz)</param>
        /// <param name="nominalNoiseLevelInMm">The noise level in [mm] that is considered nominal</param>
        /// <param name="timeWindow">Averaging time window</param>
        /// <returns>Quality data</returns>
        public static IObservable<ITimestampedData<double>> DataQuality(this IObservable<ITimestampedData<EyeInfoData>> source, double nominalFramerate, double nominalNoiseLevelInMm, TimeSpan timeWindow)
        {
            return Observable.Create<ITimestampedData<double>>(observer =>
            {
                // Each entry holds a timestamp in ms and an eye score (1 for both eyes, 0.5 for
                // one, 0 for none), oldest first.
                var dataHistory = new List<Tuple<double, double>>();
                var lockObject = new Object();

                var eyeConfigurationEvaluator = (Func<EyeConfiguration, double>)((config) =>
                {
                    switch (config)
                    {
                        case EyeConfiguration.Both: return 1.0;
                        case EyeConfiguration.Left:
                        case EyeConfiguration.Right: return 0.5;
                        case EyeConfiguration.None: return 0.0;
                        default: return 0.0;
                    }
                });
                
                var qualityCalculator = (Func<double, EyeInfoData, double>)((newTimestamp, eyeInfoData) =>
                {
                    var quality = 0.0;

                    lock (lockObject)
                    {
                        // Keeps the newest of the entries removed this call. It lets the first
                        // remaining sample still have an interval to its predecessor.
                        var queueTopTimestamp = double.NaN;

                        // truncate sequence: discard datums outside window
                        for (int i = 0; i < dataHistory.Count; i++)
                        {
                            if (newTimestamp - dataHistory[i].Item1 > timeWindow.TotalMilliseconds)
                            {
                                // Entries are oldest first, so the last one removed is the latest
                                // one dropped.
                                queueTopTimestamp = dataHistory[i].Item1;
                                dataHistory.RemoveAt(i);
                                --i;
                            }
                        }

                        // add new datum to sequence
                        dataHistory.Add(new Tuple<double,double>(newTimestamp,
                            eyeConfigurationEvaluator(eyeInfoData.ConfiguredEyesWithGaze)
                            ));

                        if (dataHistory.Count > 1)
                        {
                            var timespan = timeWindow.TotalMilliseconds;

                            // Age weight: 1 for the newest entry, falling linearly to 0 at the
                            // window edge. An entry 250 ms old in a 500 ms window gets 0.5.
                            var durationsList =
                                dataHistory.Select(data => { return 1.0 - (dataHistory.Last().Item1 - data.Item1) / (timespan); }).ToList();

                            var eyesWithGaze =
                                dataHistory.Select(data => { return data.Item2; }).ToList();

                            var framerates =
                            dataHistory
                                .Zip(dataHistory.Skip(1), (older, newer) =>
                                {
                                    // Ratio of the nominal interval to the actual interval. At a
                                    // nominal 60 Hz (16.7 ms), a 33.3 ms gap gives 0.5. It is
                                    // later capped at 1, so faster-than-nominal frames earn no
                                    // bonus.
                                    return 1000.0 / nominalFramerate / (newer.Item1 - older.Item1);
                                })
                                .ToList();

                            // if we had a datum that got removed at the beginning we also want to include it
                            // for a correct calculation from the beginning on
                            var startIndex = 0;
                            // With a dropped predecessor, every entry has an interval. Without
                            // one, the first entry has none and is skipped through startIndex.
                            if (!double.IsNaN(queueTopTimestamp))
                            {
                                framerates.Insert(0, 1000.0 / nominalFramerate / (dataHistory[0].Item1 - queueTopTimestamp));
                            }
                            else
                            {
                                startIndex = 1;
                            }

                            var durationSum =
                                durationsList.Skip(startIndex).Sum();

                            // Rescales the age weights so they average 1 over the counted entries.
                            // The result is then a weighted mean of eye score × frame ratio, in
                            // [0, 1].
                            var framerateFactor = (dataHistory.Count - startIndex) / durationSum;

                            for (var i = startIndex; i < durationsList.Count(); ++i)
                                quality +=
                                    durationsList[i]
                                    * framerateFactor
                                    * eyesWithGaze[i]
                                    * (framerates[i-startIndex] < 1.0 ? framerates[i-startIndex] : 1.0)
                                    ;
                            // Divides by the same count used in framerateFactor. It stays positive
                            // because this branch needs at least two entries.
                            quality /= (dataHistory.Count - startIndex);
                        }
                        else if (dataHistory.Count > 0)
                        {
                            // A single sample scores its eye score times the nominal interval
                            // divided by the window, e.g. 1 × 16.7 / 500 ≈ 0.033.
                            quality = dataHistory[0].Item2 * (1000.0 / nominalFramerate) / timeWindow.TotalMilliseconds;
                        }
                    }

                    return quality;
                });

                // Noise score is nominal noise divided by measured noise, capped at 1.5. NaN noise
                // (an invalid sample) is treated as 10000 mm, which gives a score near 0.
                var noiseLevels = source.NoiseSizeMm().Select(data => { return nominalNoiseLevelInMm / (Double.IsNaN(data.Data) ? 10000.0 : data.Data); })
                    .Select(data => { return data < 1.5 ? data : 1.5; });
                // Drops the first sample's quality so the Zip below pairs qualities with noise
                // values position by position.
                var qualities = source.Select(data => { return new TimestampedData<double> { Data = qualityCalculator(data.Timestamp, data.Data), Timestamp = data.Timestamp }; }).Skip(1);

                return noiseLevels.Zip(qualities, (noiseLevel, quality) => new TimestampedData<double>
                {
                    Data = ((quality.Data + noiseLevel)) / 2.0,
                    Timestamp = quality.Timestamp
                }).Subscribe(observer);
            });
        }
    }
}
