/*
 * Observes the eyeTracking.info.integrationtype state as a string, which the IsPeripheral,
 * IsBuiltIn and IsHeadMounted extensions can classify.
 */
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class EyeTrackerIntegrationTypeStateObserver
      : EngineStateObserver<string>, IEyeTrackerIntegrationTypeStateObserver
    {
        public EyeTrackerIntegrationTypeStateObserver(IContext context)
          : base(context, "eyeTracking.info.integrationtype")
        {
        }
    }
}
