using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Extension2.StateProviders
{
    /// <summary>
    /// Provides "status.configurationtool.active": the configuration tools that currently show a
    /// window.
    /// </summary>
    public interface IActiveConfigurationToolsStateProvider : IStateProvider
    {
    }
}
