/*
 * Observes the boolean engine state "eyeTracking.info.iswakeongazecapable". Its behaviour comes
 * from EngineStateObserver; this class only sets the path and the type.
 */
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    internal class EyeTrackerInfoWakeOnGazeObserver : EngineStateObserver<bool>, IEyeTrackerInfoWakeOnGazeObserver
    {
        public EyeTrackerInfoWakeOnGazeObserver(IContext context) : base(context, "eyeTracking.info.iswakeongazecapable")
        {
        }
    }
}
