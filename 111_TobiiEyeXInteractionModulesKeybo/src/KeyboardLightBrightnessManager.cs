using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    /// <summary>
    /// Tracks a cached brightness per zone and pushes changes to the hardware; call Initialize
    /// before any brightness method.
    /// </summary>
    public class KeyboardLightBrightnessManager : IKeyboardLightManager
    {
        /// <summary>
        /// Every zone starts at 50 in the cache, whatever the hardware currently shows.
        /// </summary>
        class BrightnessContainer
        {
            public int Brightness { get; set; } = 50;
        }

        readonly IUserSettings _userSettings;
        readonly IBrightnessControlApi _brightnessControlApi;

        Dictionary<int, BrightnessContainer> _brightnessContainers;
        int _globalMinBrightness;
        int _globalMaxBrightness;

        public KeyboardLightBrightnessManager(IBrightnessControlApi brightnessControlApi, IUserSettings userSettings)
        {
            _brightnessControlApi = brightnessControlApi;
            _userSettings = userSettings;
        }

        private void BrightnessControlApiOnGoDarkChanged(object sender, EventArgs eventArgs)
        {
            // The state is read back from the api rather than taken from the event, so subscribers
            // get the value current at raise time.
            OnGoDarkEnabledChanged(new GoDarkEventArgs { GoDarkEnabled = _brightnessControlApi.IsGoDarkEnabled});
        }

        /// <summary>
        /// Set brigtness for all zones
        /// </summary>
        /// <param name="brightness">Brightness value to set to all of the zones</param>
        public void SetBrightnessForAllZones(int brightness)
        {
            // Writes the hardware and updates the cached zone values on success, so later fades
            // step from the new brightness.
            foreach (var zone in _brightnessControlApi.Zones)
            {
                var result = _brightnessControlApi.SetBrightnessToZone(new ZoneBrightness { BrightnessLevel = brightness, ZoneID = zone.ZoneID });
                // A null result counts as success; only an explicit failure is logged.
                if (result != null && result.Success == false)
                    this.LogError("SetBrightnessForAllZones - failed with error code: " + result.ErrorCode);
                else if (_brightnessContainers != null && _brightnessContainers.TryGetValue(zone.ZoneID, out var container))
                    container.Brightness = brightness;
            }
        }

        /// <summary>
        /// Minimum value of keyboard brightness for the current hardware
        /// </summary>
        public int GlobalMinBrightness
        {
            get => _globalMinBrightness;
            private set
            {
                _globalMinBrightness = value;
                this.LogDebug($"Min brightness is set to {_globalMinBrightness}");
            }
        }

        /// <summary>
        /// Value of zero brightness.
        /// </summary>
        public int ZeroBrightness => 0;

        /// <summary>
        /// Maximum value of keyboard brightness for the current hardware.
        /// </summary>
        public int GlobalMaxBrightness
        {
            get => _globalMaxBrightness;
            private set
            {
                _globalMaxBrightness = value;
                this.LogDebug($"Max brightness is set to {_globalMaxBrightness}");
            }
        }

        /// <summary>
        /// An event that fires when the go dark key has been pressed
        /// </summary>
        public event EventHandler<GoDarkEventArgs> GoDarkEnabledChanged;

        protected virtual void OnGoDarkEnabledChanged(GoDarkEventArgs e)
        {
            GoDarkEnabledChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Reduces brightness to keyboard and logo.
        /// Logo will be controlled only by presence.
        /// </summary>
        /// <param name="lightFadeOutDeltaValue"></param>
        /// <returns></returns>
        public BrightnessState ReduceBrightnessForkeyboardAndLogo(byte lightFadeOutDeltaValue)
        {
            return ReduceBrightnessForZones(lightFadeOutDeltaValue, _brightnessControlApi.GetZonesForkeyboardAndLogo());
        }

        /// <summary>
        /// Reduces brightness to all zones exept keyboard.
        /// Keyobard will be controlled only by gaze.
        /// </summary>
        /// <param name="lightFadeOutDeltaValue"></param>
        /// <returns></returns>
        public BrightnessState ReduceBrightnessToAllZonesExceptKeyboard(byte lightFadeOutDeltaValue)
        {
            return ReduceBrightnessForZones(lightFadeOutDeltaValue, _brightnessControlApi.GetAllZonesExceptKeyboard());
        }

        /// <summary>
        /// Lowers every given zone toward zero, not the global minimum. Returns Min only if all
        /// zones are at zero, else Error if any failed, else Working. An empty zone list yields
        /// Min, since All is true on empty.
        /// </summary>
        private BrightnessState ReduceBrightnessForZones(byte lightFadeOutDeltaValue, IList<IZone> zones)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return BrightnessState.None;

            // ToList forces every zone to be stepped before the status is examined.
            var status =
                zones
                    .Select(zone =>
                        ReduceBrightnessForRegionWithCustomMinBrightness(zone.ZoneID, lightFadeOutDeltaValue, ZeroBrightness))
                    .ToList();

            if (status.All(p => p == BrightnessState.Min))
                return BrightnessState.Min;

            if (status.Any(p => p == BrightnessState.Error))
                return BrightnessState.Error;

            return BrightnessState.Working;
        }

        /// <summary>
        /// Fades chassis zones toward zero; results are ignored.
        /// </summary>
        public void ReduceBrightnessForChassiLights(byte lightFadeOutDeltaValue)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return;

            foreach (var zone in _brightnessControlApi.GetZonesForChassiLights())
            {
                ReduceBrightnessForRegionWithCustomMinBrightness(zone.ZoneID, lightFadeOutDeltaValue, ZeroBrightness);
            }
        }

        /// <summary>
        /// The floor here is the hardware minimum, so keyboard lights dim but stay lit.
        /// </summary>
        public void ReduceBrightnessForAllKeyboardZones(byte lightFadeOutDeltaValue)
        {
            ReduceBrightnessForKeyboardZones(lightFadeOutDeltaValue, GlobalMinBrightness);
        }

        /// <summary>
        /// The floor is caller-chosen; passing ZeroBrightness turns the keyboard fully off.
        /// </summary>
        public void ReduceBrightnessForKeyboardZones(byte lightFadeOutDeltaValue, int minBrightness)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return;

            foreach (var zone in _brightnessControlApi.GetZonesForKeyboard())
            {
                ReduceBrightnessForRegionWithCustomMinBrightness(zone.ZoneID, lightFadeOutDeltaValue, minBrightness);
            }
        }

        public void AddBrightnessForAllKeyboardZones(byte lightFadeOutDeltaValue)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return;

            foreach (var zone in _brightnessControlApi.GetZonesForKeyboard())
            {
                AddBrightnessForKeyboardRegion(zone.ZoneID, lightFadeOutDeltaValue);
            }
        }

        /// <summary>
        /// Uses the keyboard region step for every zone, and it stops each zone at the global
        /// maximum.
        /// </summary>
        public void AddBrightnessToAllZones(byte lightFadeInDeltaValue)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return;

            foreach (var zone in _brightnessControlApi.Zones)
            {
                AddBrightnessForKeyboardRegion(zone.ZoneID, lightFadeInDeltaValue);
            }
        }

        public void AddBrightnessToAllZonesExceptKeyboard(byte lightFadeInDeltaValue)
        {
            if (_brightnessControlApi.IsGoDarkEnabled)
                return;

            foreach (var zone in _brightnessControlApi.GetAllZonesExceptKeyboard())
            {
                AddBrightnessForKeyboardRegion(zone.ZoneID, lightFadeInDeltaValue);
            }
        }

        /// <summary>
        /// Returns false on any exception, leaving the cache possibly unset; later brightness calls
        /// would then throw.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                _brightnessControlApi.Initialize();

                // A duplicate zone id from the api throws here and makes Initialize return false.
                _brightnessContainers = new Dictionary<int, BrightnessContainer>();
                foreach (var zone in _brightnessControlApi.Zones)
                {
                    _brightnessContainers.Add(zone.ZoneID, new BrightnessContainer());
                }

                // Init global brightness range
                _brightnessControlApi.GoDarkChanged += BrightnessControlApiOnGoDarkChanged;
                GlobalMinBrightness = _brightnessControlApi.GlobalMinBrightness;
                GlobalMaxBrightness = _brightnessControlApi.GlobalMaxBrightness;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Raw requests to keyboard
        /// <summary>
        /// Add brightness to the specified keyboard region.
        /// </summary>
        /// <param name="keyboardRegion">Index of the keyboard region.</param>
        /// <param name="fadeInDeltaValue">LightFadeInSpeed will give an the maximum speed of the fade-in</param>
        /// <param name="fadeInDivider">Setting a fadeInDivider bigger than 1 will make the fade-in slower.</param>
        /// <returns>Behaviors.StrategiesUtilities.BrightnessState.Max when max brightness value is already reached. Max brightness value is a property of this class.</returns>
        public BrightnessState AddBrightnessForKeyboardRegion(int keyboardRegion, byte fadeInDeltaValue, int fadeInDivider = 1)
        {
            // The fade-in step is integer division of the byte by the divider: 25 with divider 2
            // gives 12; a divider above the delta gives 0, and 0 throws.
            BrightnessState state = BrightnessState.Working;

            if (_brightnessControlApi.IsGoDarkEnabled)
                return BrightnessState.None;

            var deltaValue = fadeInDeltaValue / fadeInDivider;

            BrightnessContainer region;
            if (!_brightnessContainers.TryGetValue(keyboardRegion, out region))
            {
                this.LogWarning("AddBrightnessForKeyboardRegion - unable to find region: " + keyboardRegion);
                return BrightnessState.Error;
            }

            // Returns early only on exact equality; a value above the maximum still gets clamped
            // down below.
            if (region.Brightness == GlobalMaxBrightness)
                return BrightnessState.Max;

            var previousBrightness = region.Brightness;
            var newBrightnessValue = region.Brightness + deltaValue;

            // Overshoot is clamped to the maximum, e.g. 95 + 10 with max 100 sets 100 and reports
            // Max.
            if (newBrightnessValue > GlobalMaxBrightness)
            {
                region.Brightness = GlobalMaxBrightness;
                state = BrightnessState.Max;
            }
            else
            {
                region.Brightness = newBrightnessValue;
            }

            // The cache is updated before the write and restored to its previous value if the
            // write fails.
            var result = _brightnessControlApi.SetBrightnessToZone(new ZoneBrightness { BrightnessLevel = region.Brightness, ZoneID = keyboardRegion });
            if (result != null && result.Success == false)
            {
                region.Brightness = previousBrightness;
                this.LogError("AddBrightnessForKeyboardRegion - failed with error code: " + result.ErrorCode);
                return BrightnessState.Error;
            }

            return state;
        }

        /// <summary>
        /// Reduce brightness for the specified keyboard region.
        /// </summary>
        /// <param name="keyboardRegion">Index of the keyboard region.</param>
        /// <param name="fadeOutDeltaValue">LightFadeOutSpeed will give an the maximum speed of the fade-out</param>
        /// <param name="fadeOutDivider">Setting a fadeOutDivider bigger than 1 will make the fade-out slower.</param>
        /// <returns>Behaviors.StrategiesUtilities.BrightnessState.Min when min brightness value is already reached. Min brightness value is a property of this class.</returns>
        public BrightnessState ReduceBrightnessForRegion(int keyboardRegion, byte fadeOutDeltaValue, int fadeOutDivider = 1)
        {
            return ReduceBrightnessForRegionWithCustomMinBrightness(keyboardRegion, fadeOutDeltaValue, GlobalMinBrightness, fadeOutDivider);
        }

        /// <summary>
        /// Reduce brightness for the specified keyboard region.
        /// </summary>
        /// <param name="keyboardRegion">Index of the keyboard region.</param>
        /// <param name="fadeOutDeltaValue">LightFadeOutSpeed will give an the maximum speed of the fade-out</param>
        /// <param name="minBrightness">Specified min brightness value</param>
        /// <param name="fadeOutDivider">Setting a fadeOutDivider bigger than 1 will make the fade-out slower.</param>
        /// <returns>Behaviors.StrategiesUtilities.BrightnessState.Min when min brightness value is already reached.</returns>
        private BrightnessState ReduceBrightnessForRegionWithCustomMinBrightness(int keyboardRegion, byte fadeOutDeltaValue, int minBrightness, int fadeOutDivider = 1)
        {
            // Mirror of the add path with a caller floor: 12 - 25 with floor 0 clamps to 0 and
            // reports Min.
            BrightnessState state = BrightnessState.Working;

            if (_brightnessControlApi.IsGoDarkEnabled)
                return BrightnessState.None;

            var deltaValue = fadeOutDeltaValue / fadeOutDivider;

            BrightnessContainer region;
            if (!_brightnessContainers.TryGetValue(keyboardRegion, out region))
            {
                this.LogWarning("ReduceBrightnessForRegion - unable to find region: " + keyboardRegion);
                return BrightnessState.Error;
            }

            // Exact match only; a cached value below the floor falls through and is raised to the
            // floor.
            if (region.Brightness == minBrightness)
                return BrightnessState.Min;

            var newBrightnessValue = region.Brightness - deltaValue;

            if (newBrightnessValue < minBrightness)
            {
                region.Brightness = minBrightness;
                state = BrightnessState.Min;
            }
            else
            {
                region.Brightness = newBrightnessValue;
            }

            var result = _brightnessControlApi.SetBrightnessToZone(new ZoneBrightness { BrightnessLevel = region.Brightness, ZoneID = keyboardRegion });
            if (result != null && result.Success == false)
            {
                this.LogError("AddBrightnessForKeyboardRegion - failed with error code: " + result.ErrorCode);
                return BrightnessState.Error;
            }

            return state;
        }

        public void ReleaseLights()
        {
            // Initialize must run again before any further brightness call, since the cache is
            // empty afterwards.
            _brightnessContainers.Clear();
            _brightnessControlApi.GoDarkChanged -= BrightnessControlApiOnGoDarkChanged;
            _brightnessControlApi.Release();
        }
        #endregion
    }
}
