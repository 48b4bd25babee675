/*
 * Internal observer that binds the EngineStateObserver base to the eyeTracking.info.generation
 * path as a string, adding nothing else.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    class EyeTrackerInfoGenerationObserver
      : EngineStateObserver<string>, IEyeTrackerInfoGenerationObserver
    {
        public EyeTrackerInfoGenerationObserver(IContext context)
          : base(context, "eyeTracking.info.generation")
        {
        }
    }
}
