/*
 * Observes the engine state at eyeTracking.configurationStatus, the same path
 * InteractionStateProvider reads once, and exposes it as an
 * IEyeTrackingConfigurationStatusObserver.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Configuration.InteractionEngine
{
    public class EyeTrackingConfigurationStatusObserver : EngineStateObserver<EyeTrackingConfigurationStatus>, IEyeTrackingConfigurationStatusObserver
    {
        public EyeTrackingConfigurationStatusObserver(IContext context) : base(context, "eyeTracking.configurationStatus")
        {
        }
    }
}
