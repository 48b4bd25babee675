/*
 * Answers questions about the display configuration, letting values in the emulation settings
 * override what the screen manager reports. Each query first checks its nullable emulation setting
 * and falls back to live screen data only when that setting has no value.
 * DisplayConfigurationChanged is raised when the screen manager reports changed display settings
 * and when any of the three emulated display values changes. Listeners then re-query through the
 * same methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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

            // The expression picks which setting to watch. All three registrations use the same
            // handler, so any single change raises one DisplayConfigurationChanged.
            _settings.RegisterForChangeOf((Expression<Func<IExtendedSettings, bool?>>)
                (x => x.Emulation.DisplayConfig.IsDisplayDuplicated), NotifyDisplayConfigChanged);
            _settings.RegisterForChangeOf((Expression<Func<IExtendedSettings, int?>>)
                (x => x.Emulation.DisplayConfig.NumberOfPhysicalMonitors), NotifyDisplayConfigChanged);
            _settings.RegisterForChangeOf((Expression<Func<IExtendedSettings, bool?>>)
                (x => x.Emulation.DisplayConfig.AnyMonitorSupportsWmiBrightness), NotifyDisplayConfigChanged);
        }

        public event EventHandler DisplayConfigurationChanged;

        public int GetNumberOfPhysicalMonitors()
        {
            // An emulated count wins even when it is 0. For example, an emulated 2 on a
            // one-monitor machine reports two monitors.
            if (_settings.Emulation.DisplayConfig.NumberOfPhysicalMonitors.HasValue)
            {
                return _settings.Emulation.DisplayConfig.NumberOfPhysicalMonitors.Value;
            }


            // Without emulation, the result is the number of display devices in the current screen
            // set.
            return _screenManager.Current.DisplayDevices.Count();
        }

        public bool IsDisplayDuplicated()
        {
            if (_settings.Emulation.DisplayConfig.IsDisplayDuplicated.HasValue)
            {
                return _settings.Emulation.DisplayConfig.IsDisplayDuplicated.Value;
            }

            return _screenManager.Current.IsAnyScreenDuplicated();
        }

        public bool AnyActiveMonitorSupportsWmiBrightness()
        {
            if (_settings.Emulation.DisplayConfig.AnyMonitorSupportsWmiBrightness.HasValue)
            {
                return _settings.Emulation.DisplayConfig.AnyMonitorSupportsWmiBrightness.Value;
            }


            // True as soon as one current display device supports WMI brightness; an empty device
            // list gives false.
            return _screenManager.Current.DisplayDevices.Any(x => x.SupportsWmiBrightness);
        }

        /// <summary>
        /// Reads the active display paths afresh on each call and ignores the emulation settings.
        /// It returns one entry per path, in path order, holding that path's monitor device
        /// instance ID.
        /// </summary>
        public List<string> GetActiveMonitors()
        {
            CcdFacade ccdFacade = new Ccd();
            PathsAndModes pathsAndModes = PathsAndModes.GetActive(ccdFacade);

            List<string> monitors = new List<string>();
            for (int i = 0; i < pathsAndModes.Paths.Length; i++)
            {
                monitors.Add(pathsAndModes.GetMonitorDeviceInstanceId(i));
            }

            return monitors;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            NotifyDisplayConfigChanged();
        }

        private void NotifyDisplayConfigChanged()
        {
            DisplayConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
