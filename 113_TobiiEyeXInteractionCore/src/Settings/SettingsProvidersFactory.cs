/*
 * Supplies settings providers in priority order. This implementation returns a new one-element
 * array on every call, holding only the provider given to the constructor.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Settings
{
    public class SettingsProvidersFactory : ISettingsProvidersFactory
    {
        private readonly ISettingsProvider _primarySettingsProvider;

        public SettingsProvidersFactory(
            ISettingsProvider primarySettingsProvider)
        {
            _primarySettingsProvider = primarySettingsProvider;
        }

        public ISettingsProvider[] CreatePrioritizedProviders()
        {
            var providers = new List<ISettingsProvider>
            {
                _primarySettingsProvider
            };

            return providers.ToArray();
        }
    }
}
