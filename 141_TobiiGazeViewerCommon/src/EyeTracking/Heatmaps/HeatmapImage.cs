/*
 * Turns a snapshot of timestamped pixel points into intensity maps by stamping the brush at each
 * point. A full map covers the selected time interval and sets the scaling factor. A second,
 * current map moves forward or backward through the points by adding or subtracting brush
 * contributions, so each frame only costs the points between the old and the new position. Setting
 * the interval only marks the full map as stale, and ScalingFactor and both Construct methods
 * rebuild it under the lock before using it. Video frames also subtract points older than five
 * seconds, which leaves a sliding window.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ZalreRia.SharedComponents.Logging;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    public class HeatmapImage : HeatmapImageBase, IHeatmapImage, IHeatmapPlayer, IDisposable
    {
        //These variables are inputs, they won't change after construction
        private readonly TimestampedPoint[] _heatmapData;
        private readonly double _minimalIntensity;

        //These variables relate to the full heatmap of the current interval
        private double _maxIntensity;
        /// <summary>
        /// Full-map scaling factor adjusted for interval length and used only for video frames.
        /// </summary>
        private double _videoScalingFactor;
        /// <summary>
        /// Running map that the player moves through the points. It is returned directly to callers
        /// and is not copied.
        /// </summary>
        private HeatmapIntensityMap _currentIntensityMap;
        private HeatmapIntensityMap _fullIntensityMap;
        /// <summary>
        /// Index of the first point in the interval, or -1 if there is none. The player uses start
        /// index − 1 as its "nothing applied yet" position.
        /// </summary>
        private int _startFrameIndex;
        private long _startFrameTime;
        private int _endFrameIndex;
        private long _endFrameTime;

        //These variables relate to the HeatmapPlayer functionality
        private int _currentFrameIndex;
        private long _currentFrameTime;
        /// <summary>
        /// Index of the last point subtracted because it is older than the fade window. When it is
        /// at least the start index, the current map is missing those points.
        /// </summary>
        private int _fadeFrameIndex;
        private long _fadeFrameTime;

        //These variables handle the recalculation of the full heatmap when the time interval changes
        private TimeInterval _timeInterval;
        /// <summary>
        /// Writers are interval changes, recalculations and player resets. Readers take an
        /// upgradeable read lock so they can recalculate or reset without releasing it.
        /// </summary>
        private readonly ReaderWriterLockSlim _intervalLock = new ReaderWriterLockSlim();
        private bool _needToCalculateFullHeatmap;
        /// <summary>
        /// Pending static-frame requests, so a call can act on the newest requested frame instead
        /// of its own argument.
        /// </summary>
        private readonly ConcurrentQueue<long> _staticFrameRequestQueue = new ConcurrentQueue<long>();

        /// <summary>
        /// Five seconds in the same time units the timestamps use. It is the length of the video
        /// fade window.
        /// </summary>
        private readonly long _microsecondsUntilFade = TimeSpan.FromSeconds(5).ToMicrosecondTime();

        /// <summary>
        /// Snapshots the points with ToArray. The flag is set after SetTimeInterval so the first
        /// read always builds the full map, even if SetTimeInterval returned early because the
        /// interval matched.
        /// </summary>
        public HeatmapImage(int width, int height, double minimalIntensity, HeatmapBrush brush, IEnumerable<TimestampedPoint> heatmapData)
            : this(width, height, minimalIntensity, brush, heatmapData.ToArray())
        {
            _fullIntensityMap = HeatmapIntensityMap.Empty;
            SetTimeInterval(new TimeInterval(0, long.MaxValue));
            _needToCalculateFullHeatmap = true;
        }

        private HeatmapImage(int width, int height, double minimalIntensity, HeatmapBrush brush, TimestampedPoint[] heatmapData)
            : base(width, height, brush)
        {
            _heatmapData = heatmapData;
            _minimalIntensity = minimalIntensity;
        }

        /// <summary>
        /// The upgradeable lock lets the stale full map be rebuilt, which takes the write lock,
        /// without another thread changing the interval in between.
        /// </summary>
        public double ScalingFactor
        {
            get
            {
                _intervalLock.EnterUpgradeableReadLock();
                try
                {
                    if (_needToCalculateFullHeatmap)
                    {
                        CalculateFullHeatmapForInterval(_timeInterval);
                    }
                    return _fullIntensityMap.ScalingFactor;
                }
                finally
                {
                    _intervalLock.ExitUpgradeableReadLock();
                }
            }
        }

        #region IHeatMapImage implementation

        /// <summary>
        /// Only takes the lock to store the interval. The recalculation is deferred to the next
        /// image, player or ScalingFactor read.
        /// </summary>
        public void SetTimeInterval(TimeInterval interval)
        {
            _intervalLock.EnterWriteLock();
            try
            {
                // An unchanged interval keeps the existing full map and the player position.
                if (interval.Equals(_timeInterval))
                    return;

                _timeInterval = interval;
                _needToCalculateFullHeatmap = true;
            }
            finally
            {
                _intervalLock.ExitWriteLock();
            }
        }

        public HeatmapIntensityMap ConstructHeatmapForStaticFrame(long frame)
        {
            // The request is queued before the lock is taken, so a caller blocked behind a
            // recalculation adds its frame to the queue first.
            _staticFrameRequestQueue.Enqueue(frame);
            _intervalLock.EnterUpgradeableReadLock();
            try
            {
                //This variable is here to deal with the situation where the 
                //re-calculation of the full heatmap caused by a change of time interval
                //will make the "frame" variable "stale". Alternatively, one could copy the
                //full heatmap instead of performing it in place here or store it on file.
                
                var heatmapFrame = _staticFrameRequestQueue.LastOrDefault();    
                // Each call removes exactly one entry, the oldest. The queue therefore shrinks
                // back as calls finish.
                long dummy;
                if (!_staticFrameRequestQueue.TryDequeue(out dummy))
                    Log.Warn("Was unable to dequeue static frame request - collection will be larger than needed.");

                if(_needToCalculateFullHeatmap)
                {
                    CalculateFullHeatmapForInterval(_timeInterval);
                }

                // A negative frame or an empty snapshot yields the empty map without touching the
                // player.
                if (heatmapFrame < 0 || _heatmapData.Length == 0)
                {
                    return HeatmapIntensityMap.Empty;
                }
                // A video call may have subtracted faded points. They are added back up to the
                // last fade time so the current map is cumulative again.
                if (_fadeFrameIndex >= _startFrameIndex)
                {
                    MoveUpToTime(_startFrameIndex - 1, _fadeFrameTime, (x, y, d) => _currentIntensityMap[x, y] += d);
                    _fadeFrameIndex = -1;
                    _fadeFrameTime = -1;
                }

                // Moves the player toward the target from whichever side is nearer. Example: at
                // time 1000 with the end at 10000 and a target of 9000, the distance 8000 is
                // greater than 1000. The full map is copied and points at or after 9000 are
                // subtracted.
                if (_currentFrameTime < heatmapFrame)
                {
                    Tuple<int, long> moveStatus;

                    if ((heatmapFrame - _currentFrameTime) > (_endFrameTime - heatmapFrame))
                    {
                        ResetPlayerToLastFrame();
                        moveStatus = MoveDownToTime(_currentFrameIndex, heatmapFrame,
                                                    (x, y, d) => _currentIntensityMap[x, y] -= d);
                    }
                    else
                    {
                        moveStatus = MoveUpToTime(_currentFrameIndex, heatmapFrame, (x, y, d) => _currentIntensityMap[x, y] += d);
                    }
                    _currentFrameIndex = moveStatus.Item1;
                    _currentFrameTime = moveStatus.Item2;
                }

                else if (_currentFrameTime > heatmapFrame)
                {
                    Tuple<int, long> moveStatus;
                    // Backward case: if the target is closer to the interval start than to the
                    // current time, the player restarts from an empty map and adds points up to
                    // the target.
                    if ((_currentFrameTime - heatmapFrame) > (heatmapFrame - _startFrameTime))
                    {
                        ResetPlayer();
                        moveStatus = MoveUpToTime(_currentFrameIndex, heatmapFrame,
                                                  (x, y, d) => _currentIntensityMap[x, y] += d);
                    }
                    else
                    {
                        moveStatus = MoveDownToTime(_currentFrameIndex, heatmapFrame,
                                                    (x, y, d) => _currentIntensityMap[x, y] -= d);
                    }
                    _currentFrameIndex = moveStatus.Item1;
                    _currentFrameTime = moveStatus.Item2;
                }
                // A static frame uses the full map's factor, so frames share the brightness scale
                // of the whole interval.
                _currentIntensityMap.ScalingFactor = _fullIntensityMap.ScalingFactor;
                return _currentIntensityMap;
            }
            finally
            {
                _intervalLock.ExitUpgradeableReadLock();
            }
        }

        #endregion //IHeatMapImage implementation

        #region IHeatmapPlayer implementation

        /// <summary>
        /// Keeps only points in the window (frame − 5 s, frame]. Example: frame 12 s gives a fade
        /// time of 7 s, so points up to 7 s are added and then subtracted again. A backward seek
        /// rebuilds from an empty map.
        /// </summary>
        public HeatmapIntensityMap ConstructIntensityMapForVideoFrame(long frame)
        {
            _intervalLock.EnterUpgradeableReadLock();
            try
            {
                if (_needToCalculateFullHeatmap)
                {
                    CalculateFullHeatmapForInterval(_timeInterval);
                    // After a recalculation the current map holds the whole interval, so the
                    // player restarts from empty.
                    ResetPlayer();
                }

                if (frame < 0 || _heatmapData.Length == 0)
                {
                    return HeatmapIntensityMap.Empty;
                }

                if (frame < _currentFrameTime)
                    ResetPlayer();

                var timeUntilFade = frame - _microsecondsUntilFade;

                if (_currentFrameTime < frame)
                {
                    var moveStatus = MoveUpToTime(_currentFrameIndex, frame, (x, y, d) => _currentIntensityMap[x, y] += d);
                    _currentFrameIndex = moveStatus.Item1;
                    _currentFrameTime = moveStatus.Item2;
                }
                if (_fadeFrameTime < timeUntilFade)
                {
                    // Clamped so subtraction never starts before the interval's first point.
                    // Otherwise it would subtract points that were never added.
                    _fadeFrameIndex = Math.Max(_fadeFrameIndex, _startFrameIndex - 1);
                    var moveStatus = MoveUpToTime(_fadeFrameIndex, timeUntilFade, (x, y, d) => _currentIntensityMap[x, y] -= d);
                    _fadeFrameIndex = moveStatus.Item1;
                    _fadeFrameTime = moveStatus.Item2;
                }
                _currentIntensityMap.ScalingFactor = _videoScalingFactor;
                return _currentIntensityMap;
            }
            finally
            {
                _intervalLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Puts both player positions before the first interval point and starts an empty map with
        /// the full map's scaling factor.
        /// </summary>
        public void ResetPlayer()
        {

            _intervalLock.EnterWriteLock();
            try
            {
                _currentFrameIndex = _startFrameIndex - 1;
                _currentFrameTime = -1;
                _fadeFrameIndex = _startFrameIndex - 1;
                _fadeFrameTime = -1;
                _currentIntensityMap = new HeatmapIntensityMap(Width, Height)
                {
                    ScalingFactor = _fullIntensityMap.ScalingFactor
                };
            }
            finally
            {
                _intervalLock.ExitWriteLock();
            }
        }

        #endregion //IHeatmapPlayer implementation

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _intervalLock.Dispose();
            }
        }

        #endregion //IDisposable

        #region Private methods

        /// <summary>
        /// The scale maps the larger of the observed and minimal intensity to 255. Example: a max
        /// of 51 gives 5. If both are 0, 255/0 is infinity and the factor becomes 0.
        /// </summary>
        private static double CalculateScalingFactor(double maxInputIntensity, double minimalIntensity)
        {
            var maxIntensity = maxInputIntensity < minimalIntensity ? minimalIntensity : maxInputIntensity;
            //From an image processing point of view, it's more efficient to always scale to
            //max color intensity, i.e. white pixels
            var scalingFactor = (255d/maxIntensity);
            if (double.IsInfinity(scalingFactor))
            {
                scalingFactor = 0;
            }
            return scalingFactor;
        }

        /// <summary>
        /// Deep copy through BinaryFormatter (the data contract serializer takes no
        /// multi-dimensional arrays), so changes to the current map leave the full map untouched. A
        /// null source returns default.
        /// </summary>
        private static T Clone<T>(T source)
        {
            // The type check comes first, so a non-serializable type throws even for a null
            // source.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            if (ReferenceEquals(source, null))
            {
                return default(T);
            }

            var serializer = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Sets the player on the interval's last point with a copy of the full map. The copy means
        /// later subtractions leave the full map intact.
        /// </summary>
        private void ResetPlayerToLastFrame()
        {
            _intervalLock.EnterWriteLock();
            try
            {
                _currentFrameIndex = _endFrameIndex;
                _currentFrameTime = _heatmapData[_heatmapData.Length - 1].Timestamp;
                _fadeFrameIndex = _startFrameIndex - 1;
                _fadeFrameTime = -1;
                _currentIntensityMap = Clone(_fullIntensityMap);
            }
            finally
            {
                _intervalLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Adds points after currentIndex whose timestamp is at most toTime, stopping at the
        /// interval end. It returns the last applied index and timestamp, or the unchanged index
        /// and toTime if none were applied. An index below -1 returns (0, 0).
        /// </summary>
        private Tuple<int, long> MoveUpToTime(int currentIndex, long toTime, Action<int, int, double> updateMapAction)
        {
            if (currentIndex < -1)
            {
                return new Tuple<int, long>(0, 0);
            }
            var newCurrentIndex = currentIndex;
            var newCurrentTime = toTime; //This should never remain when exiting loop, but if it does, it's the best estimate
            for (var i = currentIndex + 1; i <= _endFrameIndex; i++)
            {
                var point = _heatmapData[i];
                if (point.Timestamp > toTime)
                {
                    break;
                }
                EnumerateMapPositions(point.X, point.Y, updateMapAction);
                newCurrentIndex = i;
                newCurrentTime = point.Timestamp;
            }
            return new Tuple<int, long>(newCurrentIndex, newCurrentTime);
        }

        /// <summary>
        /// Subtracts points from currentIndex downward while their timestamp is at least toTime. It
        /// returns one below the last removed index, so the result is the newest point still
        /// included, and reports toTime as the time.
        /// </summary>
        private Tuple<int, long> MoveDownToTime(int currentIndex, long toTime, Action<int, int, double> updateMapAction)
        {
            var newCurrentIndex = currentIndex;
            var newCurrentTime = toTime; //This should never remain when exiting loop, but if it does, it's the best estimate
            for (var i = currentIndex; i >= 0; i--)
            {
                var point = _heatmapData[i];
                if (point.Timestamp < toTime)
                {
                    break;
                }
                EnumerateMapPositions(point.X, point.Y, updateMapAction);
                newCurrentIndex = i - 1;
                newCurrentTime = toTime;
            }
            return new Tuple<int, long>(newCurrentIndex, newCurrentTime);
        }

        /// <summary>
        /// The flag is checked again inside the write lock, so callers that queued behind one
        /// rebuild do not repeat it.
        /// </summary>
        private void CalculateFullHeatmapForInterval(TimeInterval interval)
        {
            _intervalLock.EnterWriteLock();
            try
            {
                if (_needToCalculateFullHeatmap)
                {
                    _fullIntensityMap = new HeatmapIntensityMap(Width, Height);
                    _maxIntensity = 0;

                    _startFrameIndex = -1;
                    _startFrameTime = -1;
                    _endFrameIndex = -1;
                    _endFrameTime = -1;
                    _currentFrameIndex = -1;
                    _currentFrameTime = -1;
                    _fadeFrameIndex = -1;
                    _fadeFrameTime = -1;

                    for (var i = 0; i < _heatmapData.Length; i++)
                    {
                        var point = _heatmapData[i];
                        // Relies on ascending timestamps: the first point past the interval end
                        // ends the scan.
                        if (point.Timestamp > interval.End)
                            break; //We can only get more time consuming from here. That is why we only have one test per loop iteration.
                        if (point.Timestamp >= interval.Start)
                        {
                            // The start values are set only by the first point inside the
                            // interval. The end and current values follow every included point.
                            _startFrameIndex = _startFrameIndex < 0 ? i : _startFrameIndex;
                            _startFrameTime = _startFrameTime < 0 ? point.Timestamp : _startFrameTime;
                            _endFrameIndex = i;

                            _currentFrameIndex = i;
                            _currentFrameTime = point.Timestamp;
                            _endFrameTime = _currentFrameTime;
                            _fadeFrameIndex = _startFrameIndex - 1;

                            // The maximum is tracked while accumulating, so no second pass over
                            // the map is needed.
                            EnumerateMapPositions(point.X, point.Y, (x, y, d) =>
                            {
                                _fullIntensityMap[x, y] += d;
                                if (_fullIntensityMap[x, y] > _maxIntensity)
                                    _maxIntensity = _fullIntensityMap[x, y];
                            });
                        }
                    }

                    var heatmapScalingFactor = CalculateScalingFactor(_maxIntensity, _minimalIntensity);
                    _fullIntensityMap.ScalingFactor = heatmapScalingFactor;
                    // The current map starts as a copy of the full map, so the player begins at
                    // the interval end.
                    _currentIntensityMap = Clone(_fullIntensityMap);

                    // For intervals longer than 35 s the factor is divided by 7 × 5 s / length.
                    // Example: for 70 s that is 0.5, so the factor doubles. Up to 35 s the Min
                    // clamps it to 1 and the factor stays unchanged.
                    if(interval.Length > 0)
                    {
                        //The division by 7 in the video scaling factor is to compensate for the averaging happening deeper in the
                        //rendering pipeline. A number of 30 fps have been chosen as a design criteria for this.
                        _videoScalingFactor = heatmapScalingFactor / Math.Min((double) _microsecondsUntilFade / interval.Length * 7, 1);
                    }
                    else
                    {
                        _videoScalingFactor = heatmapScalingFactor;
                    }
                    // Cleared only after the maps and factors are complete, inside the write lock.
                    _needToCalculateFullHeatmap = false;
                }
            }
            finally
            {
                _intervalLock.ExitWriteLock();
            }
        }
        #endregion //Private methods
    }
}
