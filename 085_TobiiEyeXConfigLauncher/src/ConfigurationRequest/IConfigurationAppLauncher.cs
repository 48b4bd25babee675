/*
 * Contract for starting a configuration flow, with its outcome delivered as a task; implementers
 * are disposable.
 */
namespace Tobii.EyeX.ConfigLauncher.ConfigurationRequest
{
    using System;
    using System.Threading.Tasks;

    using Tobii.Configuration.Contract;

    public interface IConfigurationAppLauncher : IDisposable
    {
        Task<ConfigurationRequestResult> RunConfigurationFlow(FlowType flowType);
    }
}
