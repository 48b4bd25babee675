/*
 * Host for head-mounted trackers, built on NullHost. It starts Idle with a HeadMounted
 * configuration status and placeholder info.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.EyeTracking
{
    internal class HeadMountedHost : NullHost
    {
        public HeadMountedHost()
        {
            State = EyeTrackingHostState.Idle;
            ConfigurationStatus = ConfigurationStatus.HeadMounted;
            // We start with this info but it will be overwritten in Start(ITrackerComponent, ...)
            this.EyeTrackerInfo = new EyeTrackerInfo() {
                IntegrationType = "HMD",
            };
        }

        /// <summary>
        /// Takes the tracker's real info and moves to WaitingForDevice before handing on to the
        /// NullHost start.
        /// </summary>
        public override void Start(ITrackerComponent trackerComponent, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            this.EyeTrackerInfo = trackerComponent.EyeTrackerInfo;
            State = EyeTrackingHostState.WaitingForDevice;
            base.Start(trackerComponent, eyeTrackingEngineFactory);
        }
    }
}
