/*
 * Receives lightly filtered gaze points, keeps the latest 30 in a timestamp-keyed queue and
 * republishes each accepted sample through NewGazeData. The constructor starts the stream and
 * seeds the queue with a zero point stamped at construction time, so the newest-entry lookup
 * always finds an entry. Each accepted sample updates the latest position, the last-gaze time and
 * the on-screen state. Readers get the history newest first, or an average of recent points.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Client.Foundation;
    using Client.Foundation.Streaming;

    using Common;
    using Common.Extensions;
    using Common.Statistics;
    using Common.Timing;
    using Common.Utils;

    using Extensions;

    using Foundation;

    using Framework;

    using Tobii.Tech.NETCommon.Mathematics;

    using Settings.Configuration;

    public sealed class GazeManager : DisposableBase, IGazeManager
    {
        private const int QueueSize = 30;

        /// <summary>
        /// Static, so all GazeManager instances share it and only one sample is processed at a time
        /// across them.
        /// </summary>
        private static readonly object OnlyOneEventAtATimeLock = new object();

        private readonly ThrottledInvoker _delayedGazeOffScreen = new ThrottledInvoker(500, null);

        private readonly GazePointDataProvider _lightlyFiltered;

        private readonly ConcurrentCircularQueue<double, Vector2> _prevGazes =
            new ConcurrentCircularQueue<double, Vector2>(QueueSize);

        private readonly IEyeTrackingScreenProvider _screenInfoUtils;

        private readonly UserSettings _userSettings;

        private bool _isGazeOnScreen;

        /// <summary>
        /// Sorted by timestamp descending, so index 0 is the newest point.
        /// </summary>
        public List<Vector2> GetPreviousLightlyFilteredPositions()
        {
            return _prevGazes.OrderByDescending(x => x.Key).Select(x => x.Value).ToList();
        }

        public GazeManager(
            IGlobalInteractorManager agent,
            IEyeTrackingScreenProvider screenInfoUtils,
            ITimestamper timestamper,
            UserSettings userSettings)
        {
            _screenInfoUtils = screenInfoUtils;
            _userSettings = userSettings;

            _lightlyFiltered = new LightlyFilteredGazePointDataProvider(agent) { IsDataStreamEnabled = true };
            _lightlyFiltered.Data += OnGazePointDataProviderData;

            LatestLightlyFilteredCurrent = Vector2.Zero;
            LastGazedUtc = DateTime.MinValue;

            _prevGazes.Enqueue(timestamper.GetTimestampMs(), Vector2.Zero);
        }

        public event Action<ITimestampedVector2> NewGazeData = a => { };

        public DateTime LastGazedUtc { get; private set; }

        public Vector2 GetSuggestedFixationPoint()
        {
            // use the suggested fixation average or the amount of queued items
            var amountOfItems = Math.Min(_userSettings.GazeManager.SuggestedFixationAverage, _prevGazes.Count);

            var elements = _prevGazes.Select(x => x.Value).Reverse().Take(amountOfItems).ToList();
            var sum = Vector2.Zero;
            sum = elements.Aggregate(sum, (current, pt) => current + pt);

            return sum / amountOfItems;
        }

        public Vector2 LatestLightlyFilteredCurrent { get; private set; }

        /// <summary>
        /// True when more than 200 ms have passed since the last accepted sample; because
        /// LastGazedUtc starts at MinValue, it stays true until the first sample arrives.
        /// </summary>
        public bool IsOld => (DateTime.UtcNow - LastGazedUtc).TotalMilliseconds > 200;

        private void OnGazePointDataProviderData(
            object sender,
            StreamingDataEventArgs<ITimestampedVector2> streamingDataEventArgs)
        {
            // Non-blocking: a sample that arrives while another is being processed is logged and
            // dropped rather than queued.
            if (!Monitor.TryEnter(OnlyOneEventAtATimeLock))
            {
                this.LogInfo("Dropped gaze data due to congestion");
                return;
            }

            try
            {
                var data = streamingDataEventArgs.Data;

                // NaN samples are counted as invalid and are never stored, published or used for
                // on-screen state.
                if (double.IsNaN(data.Vector2.X) || double.IsNaN(data.Vector2.Y))
                {
                    StatisticRecorder.Record("gazestream.datainvalid");
                    return;
                }

                // if the data is older than the last stored gaze
                var lastRecordedGaze = _prevGazes.Last();
                // Samples stamped at or before the newest queued one are dropped, including any
                // stamped before construction, so queued timestamps only grow.
                if (data.Timestamp <= lastRecordedGaze.Key)
                {
                    return;
                }

                SetCurrentFilteredGazePoint(data);

                NewGazeData(data);
            }
            finally
            {
                Monitor.Exit(OnlyOneEventAtATimeLock);
            }
        }

        private void SetCurrentFilteredGazePoint(ITimestampedVector2 data)
        {
            _prevGazes.Enqueue(data.Timestamp, data.Vector2.ToNewVector2());
            LatestLightlyFilteredCurrent = data.Vector2.ToNewVector2();

            // On screen means the raw point lies inside the tracked screen's device bounds.
            if (_screenInfoUtils.TrackedScreen.DeviceBounds.Contains(data.Vector2))
            {
                _delayedGazeOffScreen.Reset();
                IsGazeOnScreen = true;
            }
            else
            {
                // Leaving the screen is not applied at once; HandleGazeOffScreen runs through the
                // throttled invoker, and any on-screen sample calls Reset on it first.
                _delayedGazeOffScreen.Trigger(HandleGazeOffScreen);
            }

            LastGazedUtc = DateTime.UtcNow;
        }

        public event EventHandler IsGazeOnScreenChanged = (a, e) => { };

        public bool IsGazeOnScreen
        {
            get
            {
                return _isGazeOnScreen;
            }

            private set
            {
                // Only real transitions raise IsGazeOnScreenChanged, which passes null event args.
                if (_isGazeOnScreen == value)
                {
                    return;
                }

                _isGazeOnScreen = value;
                IsGazeOnScreenChanged(this, null);
            }
        }

        private void HandleGazeOffScreen()
        {
            IsGazeOnScreen = false;
        }

        protected override void DisposeManagedResources()
        {
            _lightlyFiltered?.Dispose();
        }
    }
}
