using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracking device status.
    /// </summary>
    public interface IEyeTrackingDeviceStatusObserver : IEngineStateObserver<EyeTrackingDeviceStatus>
    {
    }
}
