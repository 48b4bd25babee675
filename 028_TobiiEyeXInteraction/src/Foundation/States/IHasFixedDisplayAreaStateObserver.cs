using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes whether the display area is fixed.
    /// </summary>
    public interface IHasFixedDisplayAreaStateObserver : IEngineStateObserver<bool>
    {
    }
}
