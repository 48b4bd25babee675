/*
 * Answers display questions: physical monitor count, whether any screen is duplicated, and WMI
 * brightness support. Each answer comes from the emulation settings when they hold a value,
 * otherwise from the screen manager's current state. Active monitor IDs always come from live
 * display paths. Real display changes and changes to any of the three emulation settings all raise
 * DisplayConfigurationChanged, without comparing to earlier values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class GetDisplayConfigurationStrategy : IGetDisplayConfigurationStrategy
    {
        private readonly IExtendedSettings _settings;
        private readonly IScreenManager _screenManager;

        public GetDisplayConfigurationStrategy(IScreenManager screenManager, IExtendedSettings settings)
        {
            _settings = settings;
            _screenManager = screenManager;
            _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;

            // Setting changes are re-broadcast so consumers re-query the getters, which then
            // return the new override or fall back when it is cleared.
            settings.RegisterForChangeOf(x => x.Emulation.DisplayConfig.IsDisplayDuplicated, NotifyDisplayConfigChanged);
            settings.RegisterForChangeOf(x => x.Emulation.DisplayConfig.NumberOfPhysicalMonitors, NotifyDisplayConfigChanged);
            settings.RegisterForChangeOf(x => x.Emulation.DisplayConfig.AnyMonitorSupportsWmiBrightness, NotifyDisplayConfigChanged);
        }

        public event EventHandler DisplayConfigurationChanged;

        public int GetNumberOfPhysicalMonitors()
        {
            // Only null falls back to the live count; an override of 0 is returned as is.
            return _settings.Emulation.DisplayConfig.NumberOfPhysicalMonitors ?? _screenManager.Current.DisplayDevices.Count();
        }

        public bool IsDisplayDuplicated()
        {
            return _settings.Emulation.DisplayConfig.IsDisplayDuplicated ?? _screenManager.Current.IsAnyScreenDuplicated();
        }

        public bool AnyActiveMonitorSupportsWmiBrightness()
        {
            return _settings.Emulation.DisplayConfig.AnyMonitorSupportsWmiBrightness ?? _screenManager.Current.DisplayDevices.Any(x => x.SupportsWmiBrightness);
        }

        public List<string> GetActiveMonitors()
        {
            // Emulation settings are not consulted here; the list has one entry per active path,
            // in path order.
            var pathsAndModes = PathsAndModes.GetActive(new Ccd());

            var activeMonitors = new List<string>();
            for (int i = 0; i < pathsAndModes.Paths.Length; i++)
            {
                activeMonitors.Add(pathsAndModes.GetMonitorDeviceInstanceId(i));
            }
            
            return activeMonitors;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            NotifyDisplayConfigChanged();
        }

        private void NotifyDisplayConfigChanged()
        {
            // Raised synchronously with empty args on whichever thread delivered the change.
            DisplayConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
