/*
 * Fades keyboard lights according to smoothed gaze and user presence. Initialize stores the light
 * manager, computes fade steps from the user settings and subscribes to gaze points, which only
 * feed the smoothing filter. Each Update call counts as one period of 1000 / UpdateFrequency ms
 * and reads the polled presence. When the user is present, gaze past the screen height fades the
 * keyboard in, and looking away longer than a timeout fades it toward the global minimum. When
 * absent longer than a presence timeout, the keyboard fades to zero. Halt removes both
 * subscriptions.
 */
using System;
using Tobii.Common.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Filters;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    /// <summary>
    /// This strategy makes kb lights fade in proportionally when the user looks at the keyboard.
    /// 
    /// This strategy takes WoO into account.
    /// </summary>
    public class GazeStrategy : IKeyboardLightStrategy
    {
        private readonly ICheckPresence _checkPresence;
        private readonly IGazeManager _gazeManager;
        private readonly ExponentialSmoothingFilter _smoothingFilter;
        private readonly IUserSettings _userSettings;
        private readonly IScreenInfo _screenInfo;
        private readonly IStatisticsRecorder _statisticsRecorder;

        /// <summary>
        /// Milliseconds of present time since the gaze was last on the keyboard; drives the
        /// fade-out timeout.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// Milliseconds spent continuously not present; reset by any Present update.
        /// </summary>
        private float _notPresentTime;
        private IDisposable _gazePointSubscription;
        private IKeyboardLightManager _keyboardLightManager;
        private byte _lightFadeInDeltaValue;
        private byte _lightFadeOutDeltaValue;
        private double _durationBeforeStartingToFadeOut;
        private double _durationBeforeNotPresentFadeOut;
        /// <summary>
        /// Makes sure the activation statistic is recorded once per move onto the keyboard, not on
        /// every update.
        /// </summary>
        private bool _lookingAtKeyboard;
        /// <summary>
        /// A larger step than the fade-out step when the global minimum is above zero, because it
        /// covers the span from max down to zero in the same fade time.
        /// </summary>
        private byte _lightFadeOutTillZeroDeltaValue;

        public GazeStrategy(ICheckPresence checkPresence, IGazeManager gazeManager, IUserSettings userSettings, IScreenInfo screenInfo, IStatisticsRecorder statisticsRecorder)
        {
            _checkPresence = checkPresence;
            _gazeManager = gazeManager;
            _userSettings = userSettings;
            _screenInfo = screenInfo;
            _statisticsRecorder = statisticsRecorder;
            // Gaze callbacks write to this filter and HandlePresentState reads it, so the gaze
            // data and the light updates reach it by separate paths.
            _smoothingFilter = new ExponentialSmoothingFilter(new ConstantAlphaAlgorithm(0.1));
        }

        public void Update()
        {
            // Requires Initialize to have run first, because each branch other than Unknown uses
            // _keyboardLightManager.
            switch (_checkPresence.Current)
            {
                case UserPresence.Present:
                    _notPresentTime = 0f;
                    HandlePresentState();
                    break;
                case UserPresence.NotPresent:
                    _lookingAtKeyboard = false;
                    // Example: at 30 Hz each call adds about 33.3 ms. The float division keeps the
                    // fraction that CalculateDeltaValue loses.
                    _notPresentTime += 1000f / _userSettings.Moonshot.UpdateFrequency;
                    // Fades to ZeroBrightness rather than the global minimum, using the till-zero
                    // step.
                    if (_notPresentTime >= _durationBeforeNotPresentFadeOut)
                        _keyboardLightManager.ReduceBrightnessForKeyboardZones(_lightFadeOutTillZeroDeltaValue, _keyboardLightManager.ZeroBrightness);
                    break;
                // Unknown presence leaves the lights and both timers untouched.
                case UserPresence.Unknown:
                    break;
                default:
                    this.LogError($"Invalid presence for gaze strategy {_checkPresence.Current}");
                    break;
            }
        }

        public void Initialize(IKeyboardLightManager keyboardLightManager)
        {
            // Must be set before SettingsUpdated runs, because it reads the manager's brightness
            // range. That range is only re-read when settings change.
            _keyboardLightManager = keyboardLightManager;
            _userSettings.SettingsUpdated += SettingsUpdated;
            // Computes the steps and timings once now, because no settings event may have fired
            // yet.
            SettingsUpdated(null, null);

            // Kept so that Halt can dispose of it. Halt does not reset the timers or the lights.
            _gazePointSubscription = _gazeManager.SubscribeToLightlyFiltered(OnNewGazeData);
        }


        public void Halt()
        {
            _userSettings.SettingsUpdated -= SettingsUpdated;
            DisposableHelper.DisposeSafe(ref _gazePointSubscription);
        }

        private void SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            // Fade
            var timeInMsGoTillFull = _userSettings.Moonshot.Keyboard.GazeFadeInTimeMs;
            var timeInMsGoTillZero = _userSettings.Moonshot.Keyboard.ZoneFadeOutTimeMs;
            var updateFrequency = _userSettings.Moonshot.UpdateFrequency;
            var maxMinDelta = _keyboardLightManager.GlobalMaxBrightness - _keyboardLightManager.GlobalMinBrightness;
            // Example: 500 ms fade-in, 30 Hz and a 0–100 range give a step of 6, so full
            // brightness is reached in about 17 updates.
            _lightFadeInDeltaValue = Behaviors.StrategiesUtilities.KeyboardLightHelpers.CalculateDeltaValue(timeInMsGoTillFull, updateFrequency, maxMinDelta);
            _lightFadeOutDeltaValue = Behaviors.StrategiesUtilities.KeyboardLightHelpers.CalculateDeltaValue(timeInMsGoTillZero, updateFrequency, maxMinDelta);

            // Fade Out till 0
            var maxZeroDelta = _keyboardLightManager.GlobalMaxBrightness - _keyboardLightManager.ZeroBrightness;
            // Uses the same fade-out time as the step above but over the max-to-zero span, so both
            // fade-outs last about the same time.
            _lightFadeOutTillZeroDeltaValue = Behaviors.StrategiesUtilities.KeyboardLightHelpers.CalculateDeltaValue(timeInMsGoTillZero, updateFrequency, maxZeroDelta);

            // Timings
            _durationBeforeStartingToFadeOut = _userSettings.Moonshot.Keyboard.GazeTimeBeforeFadeOutMs;
            _durationBeforeNotPresentFadeOut = _userSettings.Moonshot.Keyboard.PresenceTimeBeforeFadeOutMs;
        }

        private void OnNewGazeData(StreamData<GazePointData> obj)
        {
            // Only feeds the filter; the smoothed point is read on the next Update.
            _smoothingFilter.AddUnfilteredGazePoint(obj.Data.Timestamp, (Vector2)new System.Windows.Point(obj.Data.X, obj.Data.Y));
        }

        private void HandlePresentState()
        {
            // UPDATE KEYBOARD LIGHTS
            if (_smoothingFilter.Current.Y > _screenInfo.GetDiuScreenHeight())
            {
                // Resets the look-away timer so that the fade-out delay starts again the next time
                // the gaze leaves the keyboard.
                if (_elapsedTime != 0)
                    _elapsedTime = 0;
                this.LogDebug($"Adding brightness for keyboard in Gaze strategy. Delta={_lightFadeInDeltaValue}");
                _keyboardLightManager.AddBrightnessForAllKeyboardZones(_lightFadeInDeltaValue);

                if (_lookingAtKeyboard == false)
                {
                    // The null-conditional call lets the strategy work without a statistics
                    // recorder.
                    _statisticsRecorder?.Record("powerpresence.keyboardlight.activated");
                    _lookingAtKeyboard = true;
                }
            }
            else
            {
                _elapsedTime += 1000f / _userSettings.Moonshot.UpdateFrequency;

                // Strictly greater: with a 2000 ms delay at 30 Hz, fading starts after about 60
                // updates. From then on each update steps down toward GlobalMinBrightness, not
                // zero.
                if (_elapsedTime > _durationBeforeStartingToFadeOut)
                {
                    _keyboardLightManager.ReduceBrightnessForAllKeyboardZones(_lightFadeOutDeltaValue);
                    _lookingAtKeyboard = false;
                }
            }
        }
    }
}
