using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the eye tracker's serial number.
    /// </summary>
    public interface IEyetrackerSerialNumberStateObserver : IEngineStateObserver<string>
    {
    }
}
