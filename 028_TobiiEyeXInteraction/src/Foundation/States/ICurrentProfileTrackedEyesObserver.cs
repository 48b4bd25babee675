using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the current profile's tracked eyes.
    /// </summary>
    public interface ICurrentProfileTrackedEyesObserver : IEngineStateObserver<TrackedEyes>
    {
    }
}
