using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.Interaction;

namespace Tobii.EyeTracking.Integration.Framework.Client.Internal
{
    /// <summary>
    /// Watches one module's response path for command responses.
    /// </summary>
    public interface ITestCommandResponseObserver : IEngineStateObserver<TestCommandResponse>
    {
    }
}
