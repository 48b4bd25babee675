using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracking configuration status.
    /// </summary>
    public interface IEyetrackingConfigurationStatusObserver : IEngineStateObserver<EyeTrackingConfigurationStatus>
    {
    }
}
