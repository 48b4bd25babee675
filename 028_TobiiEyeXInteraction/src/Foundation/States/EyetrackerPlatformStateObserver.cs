/*
 * Internal observer that binds the EngineStateObserver base to the eyeTracking.info.platformType
 * path as a string, with no behaviour of its own.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    class EyetrackerPlatformStateObserver
      : EngineStateObserver<string>, IEyetrackerPlatformStateObserver
    {
        public EyetrackerPlatformStateObserver(IContext context)
          : base(context, "eyeTracking.info.platformType")
        {
        }
    }
}
