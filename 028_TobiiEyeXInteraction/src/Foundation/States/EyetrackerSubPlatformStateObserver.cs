/*
 * Internal observer that binds the EngineStateObserver base to the string state
 * internal.eyeTracking.info.subplatformType and adds no other behaviour.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    class EyetrackerSubPlatformStateObserver
      : EngineStateObserver<string>, IEyetrackerSubPlatformStateObserver
    {
        public EyetrackerSubPlatformStateObserver(IContext context)
          : base(context, "internal.eyeTracking.info.subplatformType")
        {
        }

    }
}
