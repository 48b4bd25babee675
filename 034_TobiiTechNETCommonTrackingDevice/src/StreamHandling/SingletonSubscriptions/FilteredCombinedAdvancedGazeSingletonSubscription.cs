/*
 * Produces a smoothed, normalized on-display gaze point from the combined advanced gaze stream.
 * The constructor subscribes to that upstream stream once through the stream manager.
 * StartSubscription and EndSubscription then only add and remove the GazeData handler. Each sample
 * becomes a timestamped point. When at least one eye was detected, the point passes through a
 * time-and-speed weighted filter with a 105 ms window. The result goes to OnData through a handler
 * that keeps only the latest item, unlike the queue handlers the other subscriptions use.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;
using Timestamp = Tobii.Experience.Streaming.Domain.Timestamp;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class FilteredCombinedAdvancedGazeSingletonSubscription :
        SingletonStreamSubscriptionBase<FilteredCombinedAdvancedGazeData>
    {
        private readonly ICombinedAdvancedGazeSubscription _combinedAdvancedGazeDataSubscription;
        private readonly ITimestampedDataFilter<Mathematics.Vector2> _filter;
        private readonly System.TimeSpan _window = System.TimeSpan.FromMilliseconds(105);

        public FilteredCombinedAdvancedGazeSingletonSubscription(IDeviceStreams deviceStreams,
            IStreamManager streamManager)
            : base(deviceStreams, new LatestItemDataHandler<FilteredCombinedAdvancedGazeData>())
        {
            // The upstream subscription is requested here, not in StartSubscription, so it exists
            // for this object's whole lifetime. Starting and ending only toggle the event handler.
            _combinedAdvancedGazeDataSubscription =
                streamManager.Subscribe(StreamType.CombinedAdvancedGaze) as ICombinedAdvancedGazeSubscription;
            // A single filter instance carries its smoothing state across all samples.
            // EndSubscription does not reset it, so history from before a stop remains when the
            // stream restarts.
            _filter = new TimeAndSpeedWeightedFilterImproved(_window);
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start combined advanced gaze data stream");
            _combinedAdvancedGazeDataSubscription.Data += GazeData;
            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End combined advanced gaze data stream");
            _combinedAdvancedGazeDataSubscription.Data -= GazeData;
            return ResultCode.Success;
        }

        private void GazeData(object sender, CombinedAdvancedGazeData gazeData)
        {
            ITimestampedData<Mathematics.Vector2> currentGaze = new TimestampedData<Mathematics.Vector2>
            {
                Data = gazeData.Combined.GazePointOnDisplayNormalized,
                Timestamp = gazeData.Timestamp.Value
            };

            // A sample with no detected eyes is marked Invalid and skips Process. Its point never
            // enters the filter's history and is published exactly as received.
            var validity = gazeData.DetectedEyes == EyeGazeConfiguration.None ? Validity.Invalid : Validity.Valid;
            if (validity == Validity.Valid)
            {
                currentGaze = _filter.Process(currentGaze);
            }

            // The timestamp comes from the filter output rather than the raw sample. It is cast to
            // long to fill the stream's Timestamp value.
            var filteredCombinedAdvancedGazeData =
                new FilteredCombinedAdvancedGazeData(currentGaze.Data, validity, new Timestamp{Value = (long)currentGaze.Timestamp});
            OnData(filteredCombinedAdvancedGazeData);
        }
    }
}
