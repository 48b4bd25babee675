/*
 * Observes the boolean engine state "eyeTracking.info.ispowersavecapable". Its behaviour comes
 * from EngineStateObserver; this class only sets the path and the type.
 */
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    internal class EyeTrackerInfoPowerSaveObserver : EngineStateObserver<bool>, IEyeTrackerInfoPowerSaveObserver
    {
        public EyeTrackerInfoPowerSaveObserver(IContext context) : base(context, "eyeTracking.info.ispowersavecapable")
        {
        }
    }
}
