/*
 * Derives one combined gaze sample from each AdvancedGazeData produced by the advanced gaze
 * stream. The constructor obtains that upstream subscription from the stream manager,
 * StartSubscription hooks its Data event and EndSubscription unhooks it, so samples arrive only
 * between those calls. Each sample is reduced to a single EyeGazeData, either by averaging both
 * eyes or by taking one eye. It is published through OnData with detected eyes, tracked eyes and
 * timestamp copied unchanged.
 */
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class CombinedAdvancedGazeSingletonSubscription : SingletonStreamSubscriptionBase<CombinedAdvancedGazeData>
    {
        #region Variables

        private readonly IAdvancedGazeSubscription _advancedGazeDataSubscription;
        
        #endregion

        #region Constructor / Destructor

        public CombinedAdvancedGazeSingletonSubscription(IDeviceStreams deviceStreams, IStreamManager streamManager)
            : base(deviceStreams, new LatestItemDataHandler<CombinedAdvancedGazeData>())
        {
            // The as cast gives null when the result is not an IAdvancedGazeSubscription, and
            // adding the handler in StartSubscription would then throw.
            _advancedGazeDataSubscription = streamManager.Subscribe(StreamType.AdvancedGaze) as IAdvancedGazeSubscription;
        }

        #endregion

        #region Overridden Methods

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start combined advanced gaze data stream");

            _advancedGazeDataSubscription.Data += GazeData;

            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End combined advanced gaze data stream");
            
            _advancedGazeDataSubscription.Data -= GazeData;

            return ResultCode.Success;
        }

        #endregion
        
        #region Utility Methods
        
        /// <summary>
        /// Called once per upstream sample; all four output fields come either from the same
        /// average or from the same eye, because each ternary below repeats the same Left test.
        /// </summary>
        private void GazeData(object sender, AdvancedGazeData gazeData)
        {
            Vector2 gazePointOnDisplayNormalized;
            Vector3 gazePointFromScreenCenterMM;
            Vector3 eyePositionInTrackBoxNormalized;
            Vector3 eyePositionFromScreenCenterMM;

            // Averaging happens only when DetectedEyes is Both; any other value falls to the else
            // branch and takes a single eye.
            if (gazeData.DetectedEyes == EyeGazeConfiguration.Both)
            {
                // Take the average of both eyes
                gazePointOnDisplayNormalized = (gazeData.Left.GazePointOnDisplayNormalized +
                                                gazeData.Right.GazePointOnDisplayNormalized) / 2.0;
                // Every vector is averaged component by component. For example, a left normalized
                // point (0.4, 0.5) and a right one (0.6, 0.5) give (0.5, 0.5).
                gazePointFromScreenCenterMM = (gazeData.Left.GazePointFromScreenCenterMM +
                                               gazeData.Right.GazePointFromScreenCenterMM) / 2.0;
                eyePositionInTrackBoxNormalized = (gazeData.Left.EyePositionInTrackBoxNormalized +
                                                   gazeData.Right.EyePositionInTrackBoxNormalized) / 2.0;
                eyePositionFromScreenCenterMM = (gazeData.Left.EyePositionFromScreenCenterMM +
                                                 gazeData.Right.EyePositionFromScreenCenterMM) / 2.0;
            }
            else
            {
                // Any value other than Left, including None, selects the right eye.
                gazePointOnDisplayNormalized = gazeData.DetectedEyes == EyeGazeConfiguration.Left
                    ? gazeData.Left.GazePointOnDisplayNormalized
                    : gazeData.Right.GazePointOnDisplayNormalized;
                gazePointFromScreenCenterMM = gazeData.DetectedEyes == EyeGazeConfiguration.Left
                    ? gazeData.Left.GazePointFromScreenCenterMM
                    : gazeData.Right.GazePointFromScreenCenterMM;
                eyePositionInTrackBoxNormalized = gazeData.DetectedEyes == EyeGazeConfiguration.Left
                    ? gazeData.Left.EyePositionInTrackBoxNormalized
                    : gazeData.Right.EyePositionInTrackBoxNormalized;
                eyePositionFromScreenCenterMM = gazeData.DetectedEyes == EyeGazeConfiguration.Left
                    ? gazeData.Left.EyePositionFromScreenCenterMM
                    : gazeData.Right.EyePositionFromScreenCenterMM;
            }

            // DetectedEyes and TrackedEyes pass through unchanged, so consumers can still tell an
            // average from a single eye, including the case where None took the right eye's
            // values.
            var combinedAdvancedGazeData = new CombinedAdvancedGazeData(new EyeGazeData(gazePointOnDisplayNormalized,
                    gazePointFromScreenCenterMM, eyePositionInTrackBoxNormalized, eyePositionFromScreenCenterMM),
                gazeData.DetectedEyes, gazeData.TrackedEyes, gazeData.Timestamp);

            OnData(combinedAdvancedGazeData);
        }
        
        #endregion
    }
}
