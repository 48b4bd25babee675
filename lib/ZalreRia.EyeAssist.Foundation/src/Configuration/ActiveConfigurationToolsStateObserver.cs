namespace ZalreRia.EyeAssist.Foundation.Configuration
{
    using System.Collections.Generic;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.EyeX.Client;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Observes the engine's list of configuration tools that are open now; invalid while the engine
    /// has no such list.
    /// </summary>
    public class ActiveConfigurationToolsStateObserver : EngineStateObserver<List<ConfigurationTool>>
    {
        private const string StatePath = "status.configurationtool.active";

        public ActiveConfigurationToolsStateObserver(IContext context)
            : base(context, StatePath)
        {
        }

        protected override EngineStateValue<List<ConfigurationTool>> ExtractValue(StateBag stateBag)
        {
            IEnumerable<ConfigurationTool> configurationTools;
            return stateBag.TryGetStateValueAsEnumerable(out configurationTools, StatePath)
                ? new EngineStateValue<List<ConfigurationTool>>(new List<ConfigurationTool>(configurationTools))
                : EngineStateValue<List<ConfigurationTool>>.Invalid;
        }
    }
}
