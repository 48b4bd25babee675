using System.Collections.Generic;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the running configuration tools.
    /// </summary>
    public interface IActiveConfigurationToolsStateObserver : IEngineStateObserver<List<ConfigurationTool>>
    {
    }
}
