/*
 * Tracks whether display setup is currently running by watching the engine's list of active
 * configuration tools. The observer's Changed event feeds
 * ActiveConfigurationToolsStateObserverChanged, which sets IsDisplaySetupInProgress. The private
 * setter raises DisplaySetupStateChanged only when the value actually flips. The subscription made
 * in the constructor is removed in Dispose.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction.Display
{
    using System;
    using System.Collections.Generic;
    using Tobii.GazeSelection.Common.DisplayAreaHandling;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using ZalreRia.EyeAssist.Foundation.Configuration;
    using ZalreRia.SharedComponents.Extensions;
    using ZalreRia.SharedComponents.Utilities;

    public class DisplaySetupStateProvider : DisposableBase, IDisplaySetupStateProvider
    {
        private readonly ActiveConfigurationToolsStateObserver _activeConfigurationToolsStateObserver;

        /// <summary>
        /// Starts false, so a first valid update that lacks SetupDisplay raises no event.
        /// </summary>
        private bool _isDisplaySetupInProgress;

        public DisplaySetupStateProvider(ActiveConfigurationToolsStateObserver activeConfigurationToolsStateObserver)
        {
            _activeConfigurationToolsStateObserver = activeConfigurationToolsStateObserver;
            _activeConfigurationToolsStateObserver.Changed += ActiveConfigurationToolsStateObserverChanged;
        }

        public event EventHandler<DisplaySetupStateChangedEventArgs> DisplaySetupStateChanged;

        public bool IsDisplaySetupInProgress
        {
            get
            {
                return _isDisplaySetupInProgress;
            }

            private set
            {
                // Guarding on a change means repeated updates with the same result raise nothing;
                // from the initial false, results true, true, false raise two events, not three.
                if (_isDisplaySetupInProgress != value)
                {
                    _isDisplaySetupInProgress = value;
                    DisplaySetupStateChanged.Raise(this, new DisplaySetupStateChangedEventArgs(_isDisplaySetupInProgress));
                }
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (_activeConfigurationToolsStateObserver != null)
            {
                _activeConfigurationToolsStateObserver.Changed -= ActiveConfigurationToolsStateObserverChanged;
            }
        }

        private void ActiveConfigurationToolsStateObserverChanged(object sender, EngineStateValue<List<ConfigurationTool>> e)
        {
            // Invalid engine values are ignored, so the last known state is kept rather than reset
            // to false.
            if (!e.IsValid)
            {
                return;
            }

            // True whenever SetupDisplay is anywhere in the active tool list, regardless of which
            // other tools are active alongside it.
            IsDisplaySetupInProgress = e.Value.Contains(ConfigurationTool.SetupDisplay);
        }
    }
}
