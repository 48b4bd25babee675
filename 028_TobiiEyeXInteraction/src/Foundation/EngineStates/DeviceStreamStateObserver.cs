/*
 * Engine state observer fixed to PropertyBag values at the state path
 * internal.eyeTracking.info.streams, adding no behaviour beyond its base observer.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using VisualStudioThreading = Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Foundation.EngineStates
{
    public class DeviceStreamStateObserver : EngineStateObserver<PropertyBag>, IDeviceStreamStateObserver
    {
        public DeviceStreamStateObserver(IContext context)
            : base(context, "internal.eyeTracking.info.streams")
        {
        }
    }
}
