/*
 * Exposes the filtered combined advanced gaze stream from the stream manager as an event, keeps
 * the most recent sample, and judges whether a sample is fresh enough to use. The upstream Data
 * event is hooked when the first handler is added and unhooked when the handler list empties, and
 * GazeData both caches each sample and forwards it. The cached sample therefore only advances
 * while someone listens, so LastLightlyFiltered, IsOld and GetSuggestedFixationPoint reflect the
 * last sample seen during a subscription. Disposal drops all handlers and releases the stream
 * subscription.
 */
using System;
using System.Linq;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Validity = Tobii.Experience.Streaming.Domain.Streams.Device.Validity;
using Timestamp = Tobii.Experience.Streaming.Domain.Timestamp;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{    
    public class GazeProvider : DisposableBase, IGazeManager
    {
        private readonly ITimestamper _timestamper;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IFilteredCombinedAdvancedGazeSubscription _gazeSubscription;
        /// <summary>
        /// Samples older than this are treated as stale by IsValid and IsOld.
        /// </summary>
        private readonly TimeSpan _pointValidityTime = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Starts as an invalid zero sample, so IsOld is true until real data arrives.
        /// </summary>
        private FilteredCombinedAdvancedGazeData _latestGazeData;
        private EventHandler<FilteredCombinedAdvancedGazeData> _handler;
        private readonly object _lock;
        private bool _subscribed;

        public event EventHandler<FilteredCombinedAdvancedGazeData> LightlyFilteredData
        {
            add
            {
                lock (_lock)
                {
                    if (!_subscribed)
                    {
                        // Only the first added handler hooks the stream; the flag stops later
                        // additions from hooking it again.
                        _gazeSubscription.Data += GazeData;
                        _subscribed = true;
                    }
                }

                _handler += value;
            }
            remove
            {
                lock (_lock)
                {
                    _handler -= value;
                    // After the last handler is removed the delegate is null, so the stream is
                    // unhooked and a later add hooks it again.
                    if (_handler == null || !_handler.GetInvocationList().Any())
                    {
                        _gazeSubscription.Data -= GazeData;
                        _subscribed = false;
                    }
                }
            }
        }

        public GazeProvider(IStreamManager streamManager, ITimestamper timestamper, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _lock = new object();
            _timestamper = timestamper;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _gazeSubscription = streamManager.Subscribe(StreamType.FilteredCombinedAdvancedGaze, null, null) as IFilteredCombinedAdvancedGazeSubscription;

            _latestGazeData = new FilteredCombinedAdvancedGazeData(Vector2.Zero,
                                                      Validity.Invalid,
                                                      new Timestamp());
        }

        public FilteredCombinedAdvancedGazeData LastLightlyFiltered => _latestGazeData;

        public bool IsValid(FilteredCombinedAdvancedGazeData gazePointData)
        {
            if (gazePointData.Validity == Validity.Invalid)
                return false;

            // Both values are microseconds: a sample stamped 1,000,000 and read at 1,250,000 is
            // 250 ms old and valid, while at 1,400,000 it is 400 ms old and rejected.
            var timeSinceLastGazePoint = _timestamper.GetTimestampUs() - gazePointData.Timestamp.Value;
            double valueMs = timeSinceLastGazePoint / 1000d;
            return valueMs < _pointValidityTime.Milliseconds;
        }

        public bool IsOld => !IsValid(_latestGazeData);

        /// <summary>
        /// Maps the normalized point of the latest sample onto the tracked screen's pixel bounds,
        /// e.g. (0.5, 0.5) on a 1920 x 1080 screen at the origin gives (960, 540).
        /// </summary>
        public Vector2 GetSuggestedFixationPoint()
        {
            return _latestGazeData.ToScreenSpace(_eyeTrackingScreenProvider.TrackedScreen().DeviceBounds);
        }

        protected override void DisposeManagedResources()
        {
            _handler = null;
            _gazeSubscription.Data -= GazeData;
            ((IDisposable)_gazeSubscription)?.Dispose();
        }


        private void GazeData(object sender, FilteredCombinedAdvancedGazeData gazeData)
        {
            // Caching before invoking means a handler that reads LastLightlyFiltered sees the
            // sample it was just passed.
            _latestGazeData = gazeData;
            _handler?.Invoke(this, gazeData);
        }
    }
}
