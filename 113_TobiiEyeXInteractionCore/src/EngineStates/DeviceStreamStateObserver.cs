/*
 * Observes the engine state at "internal.eyeTracking.info.streams" as a PropertyBag. Its behaviour
 * comes from EngineStateObserver; this class only sets the state path and the value type.
 */
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    public class DeviceStreamStateObserver : EngineStateObserver<PropertyBag>, IDeviceStreamStateObserver
    {
        public DeviceStreamStateObserver(IContext context) : base(context, "internal.eyeTracking.info.streams")
        {
        }
    }
}
