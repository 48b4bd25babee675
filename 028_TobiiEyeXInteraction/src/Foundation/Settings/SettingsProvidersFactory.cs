/*
 * Supplies the settings framework with its providers in priority order. The list always holds just
 * the single provider passed to the constructor.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings
{
    public class SettingsProvidersFactory : ISettingsProvidersFactory
    {
        private readonly ISettingsProvider _primarySettingsProvider;
        
        public SettingsProvidersFactory(ISettingsProvider primarySettingsProvider)
        {
            _primarySettingsProvider = primarySettingsProvider;
        }

        /// <summary>
        /// A new array is built on each call, with the primary provider first.
        /// </summary>
        public ISettingsProvider[] CreatePrioritizedProviders()
        {
            var prioritizedProviders = new List<ISettingsProvider>
            {
                _primarySettingsProvider
            };
            
            return prioritizedProviders.ToArray();
        }
    }
}
