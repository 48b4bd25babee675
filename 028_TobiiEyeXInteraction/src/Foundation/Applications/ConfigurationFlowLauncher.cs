/*
 * Launches a configuration tool and returns a task that finishes with true once the engine's
 * active-tool state lists that tool, or with false if the launch reports a failure or 10 seconds
 * pass first. A timer continuation, the state observer's Changed handler and the launch callback
 * all race to set one TaskCompletionSource, and TrySetResult lets only the first of them decide.
 * The handler is attached before the launch so no state change is missed, and it is detached once
 * the task completes.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    public class ConfigurationFlowLauncher : IConfigurationFlowLauncher
    {
        /// <summary>
        /// Milliseconds, passed to Task.Delay.
        /// </summary>
        private const int WaitForConfigurationToolTimeout = 10000;
        private readonly IContext _context;
        private readonly IActiveConfigurationToolsStateObserver _activeConfigurationToolsStateObserver;

        public ConfigurationFlowLauncher(IContext context, IActiveConfigurationToolsStateObserver activeConfigurationToolsStateObserver)
        {
            _context = context;
            _activeConfigurationToolsStateObserver = activeConfigurationToolsStateObserver;
        }

        public Task LaunchConfigurationFlow(ConfigurationTool configurationTool)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The delay is never cancelled, so this continuation runs in every case; once a result
            // is already set, TrySetResult just returns false.
            Task.Delay(WaitForConfigurationToolTimeout).ContinueWith(t =>
            {
                this.LogInfo("Failed to wait for configuration tool to launch, timed out");
                return tcs.TrySetResult(false);
            });
            EventHandler<EngineStateValue<List<ConfigurationTool>>> onChanged = (sender, engineStateValue) =>
            {
                // Null or invalid updates are skipped rather than failing the launch; waiting goes
                // on until the tool appears or the timer fires.
                if (engineStateValue == null || !engineStateValue.IsValid)
                {
                    return;
                }

                this.LogInfo("Active configuration tools changed");
                if (engineStateValue.Value.Contains(configurationTool))
                {
                    tcs.TrySetResult(true);
                }
            };
            _activeConfigurationToolsStateObserver.Changed += onChanged;
            _context.LaunchConfigurationTool(configurationTool, data =>
            {
                ResultCode resultCode;
                // A missing result code counts as a failure, the same as any code other than Ok.
                if (!data.TryGetResultCode(out resultCode) || resultCode != ResultCode.Ok)
                {
                    this.LogInfo($"Failed to start configuration tool with result code {resultCode}");
                    tcs.TrySetResult(false);
                }
            });
            // Runs for any outcome, so the handler never outlives one launch attempt.
            tcs.Task.ContinueWith(t => _activeConfigurationToolsStateObserver.Changed -= onChanged);
            return tcs.Task;
        }
    }

    public interface IConfigurationFlowLauncher
    {
        Task LaunchConfigurationFlow(ConfigurationTool configurationTool);
    }
}
