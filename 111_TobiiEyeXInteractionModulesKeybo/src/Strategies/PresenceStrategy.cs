/*
 * Moves light brightness one step per Update call according to the current user presence.
 * Initialize must run before Update: it stores the light manager, subscribes to settings changes
 * and computes the fade steps at once, and Halt removes the subscription. Presence fades lights in
 * and clears the absence timer. Absence adds one tick to that timer and, after the configured
 * delay, fades lights out. Unknown presence changes nothing, not even the timer.
 */
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Interaction.Framework;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class PresenceStrategy : IKeyboardLightStrategy
    {
        private readonly ICheckPresence _checkPresence;
        private readonly IUserSettings _userSettings;
        private readonly IStatisticsRecorder _statisticsRecorder;
        public bool ExcludeKeyboard { get; set; }
        /// <summary>
        /// Becomes NotPresent only once fading out has begun, so the statistic is recorded once per
        /// absence, and again after the user has been present in between.
        /// </summary>
        private UserPresence _current = UserPresence.Unknown;

        private double _elapsedTime;
        private IKeyboardLightManager _keyboardLightManager;
        /// <summary>
        /// Per-tick step sizes, derived from fade time, update frequency and the manager's
        /// brightness range.
        /// </summary>
        private byte _lightFadeInDeltaValue;
        private byte _lightFadeOutDeltaValue;
        private double _durationBeforeStartingToFadeOut;

        public PresenceStrategy(ICheckPresence checkPresence, IUserSettings userSettings, IStatisticsRecorder statisticsRecorder)
        {
            _checkPresence = checkPresence;
            _userSettings = userSettings;
            _statisticsRecorder = statisticsRecorder;            
        }

        public void Initialize(IKeyboardLightManager keyboardLightManager)
        {
            // Assigned first because SettingsUpdated reads the manager's brightness range.
            _keyboardLightManager = keyboardLightManager;
            _userSettings.SettingsUpdated += SettingsUpdated;
            // Called directly so the steps exist before the first Update.
            SettingsUpdated(null, null);
        }

        public void Halt()
        {
            _userSettings.SettingsUpdated -= SettingsUpdated;
        }

        private void SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            var fadeInTimeMs = _userSettings.Moonshot.Keyboard.PresenceFadeInTimeMs;
            var fadeOutTimeMs = _userSettings.Moonshot.Keyboard.PresenceFadeOutTimeMs;
            var updateFreq = _userSettings.Moonshot.UpdateFrequency;
            var totalBrightness = _keyboardLightManager.GlobalMaxBrightness - _keyboardLightManager.ZeroBrightness;
            _lightFadeInDeltaValue = KeyboardLightHelpers.CalculateDeltaValue(fadeInTimeMs, updateFreq, totalBrightness);
            _lightFadeOutDeltaValue = KeyboardLightHelpers.CalculateDeltaValue(fadeOutTimeMs, updateFreq, totalBrightness);
            _durationBeforeStartingToFadeOut = _userSettings.Moonshot.Keyboard.PresenceTimeBeforeFadeOutMs;
        }

        public void Update()
        {            
            var detected = _checkPresence.Current;

            switch(detected)
            {
                case UserPresence.Present:
                    // Resets the absence timer, so a later absence waits the full delay again.
                    if(_elapsedTime > 0)
                    {
                        _elapsedTime = 0;
                    }
                    if (ExcludeKeyboard)
                    {
                        _keyboardLightManager.AddBrightnessToAllZonesExceptKeyboard(_lightFadeInDeltaValue);
                    }
                    else
                    {
                        _keyboardLightManager.AddBrightnessToAllZones(_lightFadeInDeltaValue);
                    }
                    _current = UserPresence.Present;
                    break;

                case UserPresence.NotPresent:
                    BrightnessState brightnessState;

                    // Adds one tick's length in milliseconds. At UpdateFrequency 20 this adds 50,
                    // so with a 3000 ms delay fading starts on the 61st absent tick, because 3000
                    // is not greater than 3000.
                    _elapsedTime += 1000.0f/ _userSettings.Moonshot.UpdateFrequency;

                    if (_elapsedTime > _durationBeforeStartingToFadeOut)
                    {                        
                        if (ExcludeKeyboard)
                        {
                            brightnessState = _keyboardLightManager.ReduceBrightnessToAllZonesExceptKeyboard(_lightFadeOutDeltaValue);
                        }
                        else
                        {
                            brightnessState = _keyboardLightManager.ReduceBrightnessForkeyboardAndLogo(_lightFadeOutDeltaValue);
                        }

                        // Chassis lights fade only on ticks where the first group reports Min, so
                        // they dim after it.
                        if (brightnessState == BrightnessState.Min)
                        {
                            _keyboardLightManager.ReduceBrightnessForChassiLights(_lightFadeOutDeltaValue);
                        }

                        if (_current != UserPresence.NotPresent)
                        {
                            _current = UserPresence.NotPresent;
                            _statisticsRecorder?.Record("powerpresence.lightsoff.activated");
                        }
                    }
                    break;

                case UserPresence.Unknown:                    
                    break;

                default:
                    this.LogError($"Invalid presence {_checkPresence.Current} in presencestrategy");
                    break;
            }
        }
    }
}
