/*
 * Runnable feature that does no work on start or stop beyond logging, and exposes whether face ID
 * re-enrollment is needed. BlurManager reads this on each unblur to decide whether to show the
 * enrollment notification.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Api;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class FaceIdFeature : RunnableBase, IFaceIdFeature
    {
        protected override string FeatureName => "Face id";

        private readonly Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment.IFaceIdEnrollmentHandler _faceIdEnrollmentHandler;

        public FaceIdFeature(IFeatureApi featureApi)
            : base(null)
        {
            _faceIdEnrollmentHandler = featureApi.FaceIdEnrollmentHandler;
        }

        /// <summary>
        /// Read from the streaming enrollment handler on every access, so it always reflects the
        /// handler's current value.
        /// </summary>
        public bool IsReEnrollmentNeeded
        {
            get { return _faceIdEnrollmentHandler.ReEnrollmentNeeded; }
        }

        /// <summary>
        /// Run and halt only log; the flag above is usable whether or not the feature is running.
        /// </summary>
        protected override Task OnRun()
        {
            this.LogDebug("FaceIdFeature - started");

            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogDebug("FaceIdFeature - stopped");

            return Task.CompletedTask;
        }
    }
}
