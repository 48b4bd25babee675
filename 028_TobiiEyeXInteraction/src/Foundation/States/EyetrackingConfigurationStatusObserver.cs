/*
 * Observes the eyeTracking.configurationStatus state path, typed as
 * EyeTrackingConfigurationStatus, and adds nothing to the EngineStateObserver base.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class EyetrackingConfigurationStatusObserver
      : EngineStateObserver<EyeTrackingConfigurationStatus>, IEyetrackingConfigurationStatusObserver
    {
        public EyetrackingConfigurationStatusObserver(IContext context)
          : base(context, "eyeTracking.configurationStatus")
        {
        }
    }
}
