/*
 * Feature whose run and halt only write a debug log line; the stream manager argument is not kept,
 * and null goes to the base constructor.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.DevicePresence;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class FaceIdFeature : RunnableBase, IFaceIdFeature
    {
        protected override string FeatureName { get { return "Face id"; } }

        public FaceIdFeature(IStreamManager streamManager) : base(null)
        {
        }

        protected override void OnRun()
        {
            this.LogDebug("FaceIdFeature - started");
        }

        protected override void OnHalt()
        {
            this.LogDebug("FaceIdFeature - stopped");
        }
    }
}
