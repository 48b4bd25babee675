/*
 * Provides fallback angle-sensor state. The sensor reads as unavailable and the tracker-to-screen
 * angle reads 0, both registered as fixed container values at rank 1000.
 */
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class FallbackTrackerToScreenAngleComponent : ValueStateComponentBase
    {
        private static readonly PropertyPath AngleSensorAvailablePath = "component.sensors.angle.available";
        private static readonly PropertyPath TrackerToScreenAngleValuePath = "component.sensors.angle.trackertoscreen";

        public FallbackTrackerToScreenAngleComponent()
        {
            Rank = 1000;
            AddValueByContainer(AngleSensorAvailablePath, false, null);
            AddValueByContainer(TrackerToScreenAngleValuePath, 0, null);
        }

        /// <summary>
        /// Always eligible, with no error, so these defaults apply for every parameter.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }
    }
}
