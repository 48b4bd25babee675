using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes and sets whether eye tracking is enabled.
    /// </summary>
    public interface IEyeTrackingEnabledStateObserver : IExtendedEngineStateObserver<bool>
    {
    }
}
