using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes and sets the EDI eye position.
    /// </summary>
    public interface IEdiEyePositionStateObserver : IExtendedEngineStateObserver<PropertyBag>
    {
    }
}
