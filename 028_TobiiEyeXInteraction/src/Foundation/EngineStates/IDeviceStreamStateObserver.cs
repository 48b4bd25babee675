using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.EngineStates
{
    /// <summary>
    /// Observes which device streams the engine reports.
    /// </summary>
    public interface IDeviceStreamStateObserver : IEngineStateObserver<PropertyBag>
    {
    }
}
