using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.Configuration.InteractionEngine
{
    /// <summary>
    /// Follows the engine's eye tracking configuration status.
    /// </summary>
    public interface IEyeTrackingConfigurationStatusObserver : IEngineStateObserver<EyeTrackingConfigurationStatus>
    {
    }
}
