/*
 * A runnable feature whose run and halt only log. It reports whether Face ID needs re-enrollment,
 * which BlurManager reads to show an enrollment notification after unblurring.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class FaceIdFeature : RunnableBase, IFaceIdFeature
    {
        private readonly IStreamManager _streamManager;

        public FaceIdFeature(IStreamManager streamManager)
            : base(null)
        {
            _streamManager = streamManager;
        }

        protected override string FeatureName => "Face id";

        protected override void OnRun()
        {
            this.LogDebug("FaceIdFeature - started");
        }

        protected override void OnHalt()
        {
            this.LogDebug("FaceIdFeature - stopped");
        }

        /// <summary>
        /// Evaluated afresh through the stream manager on each read; nothing is cached.
        /// </summary>
        public bool IsReEnrollmentNeeded => FaceIdReadinessHelper.IsReEnrollmentNeeded(_streamManager);
    }
}
