/*
 * Decides whether the keyboard light feature can be used. A configured emulation state, when
 * present, overrides the check. Otherwise the feature counts as usable only if the configured DLL
 * exists on disk, loads, and exports a type with the expected name. Changes to the emulated state
 * are forwarded as KeyboardLightAvailabilityChanged so that listeners can call Check again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class CanLoadIfDllExists : ICanUseKeyboardLight
    {
        private readonly ILoadBrightnessApiInfo _apiInfo;
        private readonly IExtendedSettings _settings;

        public CanLoadIfDllExists(ILoadBrightnessApiInfo loadBrightnessApiInfo, IExtendedSettings settings = null)
        {
            _apiInfo = loadBrightnessApiInfo;
            _settings = settings;
            // Settings are optional; with null nothing is subscribed and the emulation override
            // never applies in Check.
            settings?.RegisterForChangeOf(x => x.Emulation.Environment.KeyboardLightState,
                NotifyKeyboardLightAvailabilityChanged);
        }

        public event EventHandler KeyboardLightAvailabilityChanged;

        public bool Check()
        {
            if (_settings?.Emulation.Environment.KeyboardLightState != null)
                return _settings.Emulation.Environment.KeyboardLightState.Value == KeyboardLightConfig.Ok;

            // Path and DllName are joined by plain concatenation, so Path has to end with a
            // directory separator for the file to be found.
            var moduleFullPath = _apiInfo.Path + _apiInfo.DllName;

            if (!File.Exists(moduleFullPath))
            {
                return false;
            }

            try
            {
                // Any exception from loading the assembly or enumerating its exported types is
                // caught below, logged, and turned into false.
                var brightnessApiClass =
                    Assembly.LoadFrom(moduleFullPath)
                        .GetExportedTypes()
                        .FirstOrDefault(n => n.Name == _apiInfo.Name);


                if (brightnessApiClass != null)
                {
                    return true;
                }

                this.LogError("Keyboardlight module could not find class " + _apiInfo.Name + " in " + _apiInfo.DllName);
            }

            catch (Exception exception)
            {
                this.LogError("Keyboardlight found dll, but could not load BrightnessApi from " + moduleFullPath,
                    exception);
            }

            return false;
        }

        private void NotifyKeyboardLightAvailabilityChanged()
        {
            KeyboardLightAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
