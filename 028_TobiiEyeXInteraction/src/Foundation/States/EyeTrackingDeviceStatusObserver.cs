/*
 * Binds the EngineStateObserver base to the eyeTracking.state path, typed as
 * EyeTrackingDeviceStatus; the class body is empty and adds nothing.
 */
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class EyeTrackingDeviceStatusObserver
      : EngineStateObserver<EyeTrackingDeviceStatus>, IEyeTrackingDeviceStatusObserver
    {
        public EyeTrackingDeviceStatusObserver(IContext context)
          : base(context, "eyeTracking.state")
        {
        }
    }
}
