/*
 * Observes the global.eyeTrackingEnabled flag as a bool and, through ExtendedEngineStateObserver,
 * can also write it with SetValue or Reset.
 */
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class EyeTrackingEnabledStateObserver
      : ExtendedEngineStateObserver<bool>, IEyeTrackingEnabledStateObserver
    {
        public EyeTrackingEnabledStateObserver(IContext context)
          : base(context, "global.eyeTrackingEnabled")
        {
        }
    }
}
