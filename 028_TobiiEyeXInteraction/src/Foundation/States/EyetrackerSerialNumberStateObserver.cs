/*
 * Internal observer that reads the eyeTracking.info.serialnumber state as a string through the
 * EngineStateObserver base, adding nothing else.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    class EyetrackerSerialNumberStateObserver
      : EngineStateObserver<string>, IEyetrackerSerialNumberStateObserver
    {
        public EyetrackerSerialNumberStateObserver(IContext context)
          : base(context, "eyeTracking.info.serialnumber")
        {
        }
    }
}
