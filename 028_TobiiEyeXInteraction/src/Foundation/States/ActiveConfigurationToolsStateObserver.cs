/*
 * Reads the engine state at the active-configuration-tool path and exposes it as a list of
 * configuration tools, the value ConfigurationFlowLauncher watches through the Changed event.
 * ExtractValue delegates to ExtractValues with the fixed path.
 */
using System.Collections.Generic;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class ActiveConfigurationToolsStateObserver : EngineStateObserver<List<ConfigurationTool>>, IActiveConfigurationToolsStateObserver
    {
        private const string StatePath = "status.configurationtool.active";

        public ActiveConfigurationToolsStateObserver(IContext context)
            : base(context, StatePath)
        { }

        protected override EngineStateValue<List<ConfigurationTool>> ExtractValue(StateBag stateBag)
        {
            return ExtractValues(stateBag, StatePath);
        }

        public EngineStateValue<List<ConfigurationTool>> ExtractValues(StateBag stateBag, string statePath)
        {
            IEnumerable<ConfigurationTool> configurationTools;
            // When the state can be read as a sequence, it is copied into a new list; otherwise
            // the Invalid value is returned, which the launcher's handler ignores.
            if (stateBag.TryGetStateValueAsEnumerable(out configurationTools, statePath))
            {
                var launchedConfigurationTools = new List<ConfigurationTool>(configurationTools);
                return new EngineStateValue<List<ConfigurationTool>>(launchedConfigurationTools);
            }
            return EngineStateValue<List<ConfigurationTool>>.Invalid;
        }
    }
}
