using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Provides "status.configurationtool.active": the configuration tools that are currently
    /// active.
    /// </summary>
    public interface IActiveConfigurationToolsStateProvider : IStateProvider
    {
    }
}
