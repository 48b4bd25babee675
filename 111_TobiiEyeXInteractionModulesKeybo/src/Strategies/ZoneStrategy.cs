/*
 * Lights four keyboard zones from where the smoothed gaze falls beyond the screen's normalized Y
 * range, within its X range plus a margin. Gaze samples arrive through a subscription, go into an
 * exponential smoothing filter and update the latest timestamp. Update is called once per tick: it
 * reads user presence and the smoothed point, brightens the gazed zone by a fade-in step and,
 * after a dwell time in that zone, fades other zones. Fade steps and thresholds are recalculated
 * from user settings whenever they change and are scaled by the light manager's brightness range.
 * Initialize must run before Update, because it sets the light manager, the region table and the
 * gaze subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LightFX;
using Tobii.Common.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Filters;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class ZoneStrategy : IKeyboardLightStrategy
    {
        private readonly IScreenInfo _eyeTrackingScreenProvider;
        private readonly ITimestamper _timestamper;
        private readonly IGazeManager _gazeManager;
        private readonly ICheckPresence _checkPresence;
        private IDisposable _gazePointSubscription;
        /// <summary>
        /// Built with a constant alpha of 0.1. ValidX, ValidY and the zone lookup read only its
        /// Current value, never the raw samples.
        /// </summary>
        private readonly ExponentialSmoothingFilter _smoothingFilter;

        private readonly IUserSettings _userSettings;

        private IKeyboardLightManager _keyboardLightManager;
        private List<KeyboardRegionState> _keyboardRegionStates;
        private KeyboardRegion _lastMainKeyboardRegion;

        private readonly IStatisticsRecorder _statisticsRecorder;

        // time stamps and zone logic
        private double _elapsedTime;
        /// <summary>
        /// Milliseconds of consecutive ticks without the user present. Presence resets it to zero,
        /// while Unknown neither adds to it nor resets it. _elapsedTime above is the dwell time in
        /// the current main region, and both zone strategies share it.
        /// </summary>
        private double _notPresentTime;

        private byte _lightFadeInDeltaValue;
        private byte _lightFadeOutDeltaValue;
        private double _durationBeforeZoneStartsFadeOut;
        private double _durationBeforeNotPresentFadeOut;

        private bool _lookingAtKeyboard;
        private const int _keyboardMarginX = 40;
        private double _lastGazePointTimeStamp;
        private const double GazePointValidityTimeMs = 300;

        private readonly NormalizeFromScreen _normalizer;
        /// <summary>
        /// The fade-out step used while the user is absent. It is scaled to maximum minus zero
        /// brightness, not maximum minus minimum, so fading all the way to zero takes the same
        /// configured fade-out time.
        /// </summary>
        private byte _lightFadeOutTillZeroDeltaValue;
        private const double KeyboardMarginX = 0.05;

        public ZoneStrategy(IGazeManager gazeManager, IScreenInfo eyeTrackingScreenProvider, ITimestamper timestamper, ICheckPresence checkPresence, IUserSettings userSettings, IStatisticsRecorder statisticsRecorder)
        {
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _timestamper = timestamper;
            _checkPresence = checkPresence;
            _userSettings = userSettings;
            _statisticsRecorder = statisticsRecorder;

            _smoothingFilter = new ExponentialSmoothingFilter(new ConstantAlphaAlgorithm(0.1));

            _normalizer = new NormalizeFromScreen(_eyeTrackingScreenProvider);
        }

        private void SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            var zoneFadeInTimeMs = _userSettings.Moonshot.Keyboard.ZoneFadeInTimeMs;
            var zoneFadeOutTimeMs = _userSettings.Moonshot.Keyboard.ZoneFadeOutTimeMs;
            var updateFrequency = _userSettings.Moonshot.UpdateFrequency;
            // This reads _keyboardLightManager, which is why Initialize assigns it before the
            // first call.
            var globalScale = _keyboardLightManager.GlobalMaxBrightness - _keyboardLightManager.GlobalMinBrightness;

            // Each delta is the brightness change per tick, computed from the fade time, the
            // update frequency and the brightness span, so that a full fade takes about the
            // configured time.
            _lightFadeInDeltaValue = KeyboardLightHelpers.CalculateDeltaValue(zoneFadeInTimeMs, updateFrequency, globalScale);
            _lightFadeOutDeltaValue = KeyboardLightHelpers.CalculateDeltaValue(zoneFadeOutTimeMs, updateFrequency, globalScale);

            var fadeOutScale = _keyboardLightManager.GlobalMaxBrightness - _keyboardLightManager.ZeroBrightness;
            _lightFadeOutTillZeroDeltaValue = KeyboardLightHelpers.CalculateDeltaValue(zoneFadeOutTimeMs, updateFrequency, fadeOutScale);

            _durationBeforeZoneStartsFadeOut = _userSettings.Moonshot.Keyboard.ZoneTimeBeforeFadeOutMs;
            _durationBeforeNotPresentFadeOut = _userSettings.Moonshot.Keyboard.PresenceTimeBeforeFadeOutMs;
        }

        public void Update()
        {
            // Called once per tick; the elapsed-time steps below assume ticks come at
            // UpdateFrequency per second.
            switch(_checkPresence.Current)
            {
                case UserPresence.True:
                    _notPresentTime = 0;
                    HandlePresentState();
                    break;
                case UserPresence.False:
                    // Example: at 20 updates per second each tick adds 50 ms. With a 2000 ms
                    // threshold, 40 ticks reach exactly 2000, which is not greater, so fading to
                    // zero starts on the 41st tick.
                    _notPresentTime += 1000f / _userSettings.Moonshot.UpdateFrequency;
                    if(_notPresentTime > _durationBeforeNotPresentFadeOut) _keyboardLightManager.ReduceBrightnessForKeyboardZones(_lightFadeOutTillZeroDeltaValue, _keyboardLightManager.ZeroBrightness);
                    // Clearing the flag means the next valid gaze after the user returns counts as
                    // a new look for statistics.
                    _lookingAtKeyboard = false;
                    break;
                // Unknown presence leaves brightness, timers and the looking flag unchanged.
                case UserPresence.Unknown:
                    break;
                default:
                    this.LogError($"Invalid presence {_checkPresence.Current} in {nameof(ZoneStrategy)}");
                    break;
            }
        }

        public void Initialize(IKeyboardLightManager keyboardLightManager)
        {
            _keyboardLightManager = keyboardLightManager;

            // Subscribed before the direct call, and the direct call fills the fade steps and
            // thresholds before the first Update.
            _userSettings.SettingsUpdated += SettingsUpdated;
            SettingsUpdated(null, null);

            // The region table is rebuilt on each Initialize.
            AddKeyboardRegionStates();

            _gazePointSubscription = _gazeManager.SubscribeToLightlyFiltered(OnNewGazeData);

            _normalizer.Initialize();
        }

        public void Halt()
        {
            _userSettings.SettingsUpdated -= SettingsUpdated;
            // Only the settings handler and the gaze subscription are undone. Brightness, timers
            // and the last region keep their values.
            DisposableHelper.DisposeSafe(ref _gazePointSubscription);
        }

        private void OnNewGazeData(StreamData<GazePointData> obj)
        {
            // Stored separately from the filter so ValidTimestamp can reject a smoothed point once
            // the samples stop coming.
            _lastGazePointTimeStamp = obj.Data.Timestamp;
            _smoothingFilter.AddUnfilteredGazePoint(obj.Data.Timestamp, new Vector2(obj.Data.X, obj.Data.Y));
        }

        private void AddKeyboardRegionStates()
        {
            _keyboardRegionStates = new List<KeyboardRegionState>();
            // Table order is index 0 = Right through index 3 = Left.
            // GetCurrentlyGazedKeyboardRegion depends on this order when it maps screen quarters
            // to entries. Each entry names a region and its two neighbours, with None at the two
            // ends.
            _keyboardRegionStates.Add(new KeyboardRegionState(KeyboardRegion.Right, KeyboardRegion.RightCenter, KeyboardRegion.None));
            _keyboardRegionStates.Add(new KeyboardRegionState(KeyboardRegion.RightCenter, KeyboardRegion.LeftCenter, KeyboardRegion.Right));
            _keyboardRegionStates.Add(new KeyboardRegionState(KeyboardRegion.LeftCenter, KeyboardRegion.Left, KeyboardRegion.RightCenter));
            _keyboardRegionStates.Add(new KeyboardRegionState(KeyboardRegion.Left, KeyboardRegion.None, KeyboardRegion.LeftCenter));
        }

        private void HandlePresentState()
        {
            // All three must hold: gaze beyond normalized Y 1.0, X inside the widened range, and a
            // sample no older than 300 ms.
            if (ValidY() && ValidX() && ValidTimestamp())
            {
                if (!_lookingAtKeyboard)
                {
                    _lookingAtKeyboard = true;
                    // Runs only on the change from not looking to looking, not on every tick spent
                    // on the keyboard.
                    RecordStatistics();
                }
                HandleGazeOnKeyboard(_userSettings.Moonshot.Keyboard.Strategy);
            }
            else
            {
                // Gaze that is off the keyboard, or stale, fades every keyboard zone by the normal
                // fade-out step.
                _keyboardLightManager.ReduceBrightnessForAllKeyboardZones(_lightFadeOutDeltaValue);
                _lookingAtKeyboard = false;
            }
        }

        private DateTime _lastStatisticsRecording;

        private void RecordStatistics()
        {
            // Records at most once per 24 hours. The default DateTime.MinValue lets the first look
            // record at once.
            if (_lastStatisticsRecording == DateTime.MinValue || _lastStatisticsRecording.AddHours(24) < DateTime.Now)
            {
                _statisticsRecorder?.Record("powerpresence.keyboardlightzones.activated");
                _lastStatisticsRecording = DateTime.Now;
            }
        }

        private bool ValidX()
        {
            double normalizedX = _normalizer.NormalizedX(_smoothingFilter.Current.X);
            // The range is widened by 0.05 on each side: a normalized X of -0.03 or 1.04 passes,
            // while 1.06 fails.
            return (-KeyboardMarginX < normalizedX && normalizedX < (1 + KeyboardMarginX));
        }

        private bool ValidY()
        {
            var normalizedY = _normalizer.NormalizedY(_smoothingFilter.Current.Y);
            return normalizedY > 1.0;
        }

        private bool ValidTimestamp()
        {
            if (_timestamper == null) return true;
            // With no timestamper the gaze is never treated as stale. Otherwise a sample older
            // than 300 ms counts as not looking at the keyboard.
            return _timestamper.DeltaTime(_lastGazePointTimeStamp) < GazePointValidityTimeMs;
        }

        private void HandleGazeOnKeyboard(int strategy)
        {
            var currentlyGazedRegion = GetCurrentlyGazedKeyboardRegion((Point)_smoothingFilter.Current);
            // Every table entry has a main region other than None, so the lookup never returns a
            // None main region.
            if (currentlyGazedRegion.MainKeyboardRegion == KeyboardRegion.None) return;

            // Only strategy values 0 and 2 act here. Any other value changes no brightness and
            // does not advance the dwell timer.
            switch (strategy)
            {
                case 0:
                    HandleGazedLeftRightRegion(currentlyGazedRegion);
                    break;
                case 2:
                    HandleGazedRegionOnly(currentlyGazedRegion);
                    break;
            }
        }

        private void HandleGazedLeftRightRegion(KeyboardRegionState currentlyGazedRegion)
        {
            // Neighbours get the same fade-in step with an extra argument of 2, while the gazed
            // region gets the call without it.
            _keyboardLightManager.AddBrightnessForKeyboardRegion((int)currentlyGazedRegion.MainKeyboardRegion, _lightFadeInDeltaValue);

            if (currentlyGazedRegion.LeftKeyboardRegion != KeyboardRegion.None)
            {
                _keyboardLightManager.AddBrightnessForKeyboardRegion((int)currentlyGazedRegion.LeftKeyboardRegion, _lightFadeInDeltaValue, 2);
            }

            if (currentlyGazedRegion.RightKeyboardRegion != KeyboardRegion.None)
            {
                _keyboardLightManager.AddBrightnessForKeyboardRegion((int)currentlyGazedRegion.RightKeyboardRegion, _lightFadeInDeltaValue, 2);
            }

            // Moving to another region restarts the dwell timer, so other zones fade only after
            // the gaze stays in one region long enough.
            if(_lastMainKeyboardRegion != currentlyGazedRegion.MainKeyboardRegion)
            {
                _lastMainKeyboardRegion = currentlyGazedRegion.MainKeyboardRegion;
                _elapsedTime = 0;
            }

            // Example: at 30 updates per second each tick adds about 33.3 ms, so a 1000 ms dwell
            // is reached after roughly 30 ticks in the same region.
            _elapsedTime += 1000f / _userSettings.Moonshot.UpdateFrequency;

            if (_elapsedTime < _durationBeforeZoneStartsFadeOut) return;

            // Fades only regions whose index is two or more away from the gazed index. The gazed
            // region and its direct neighbours stay lit; for example, gazing at index 1 fades only
            // index 3.
            switch ((int)currentlyGazedRegion.MainKeyboardRegion)
            {
                case 0:
                    _keyboardLightManager.ReduceBrightnessForRegion(2, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(3, _lightFadeOutDeltaValue);
                    break;
                case 1:
                    _keyboardLightManager.ReduceBrightnessForRegion(3, _lightFadeOutDeltaValue);
                    break;
                case 2:
                    _keyboardLightManager.ReduceBrightnessForRegion(0, _lightFadeOutDeltaValue);
                    break;
                case 3:
                    _keyboardLightManager.ReduceBrightnessForRegion(0, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(1, _lightFadeOutDeltaValue);
                    break;
            }
        }

        private void HandleGazedRegionOnly(KeyboardRegionState currentlyGazedRegion)
        {
            _keyboardLightManager.AddBrightnessForKeyboardRegion((int)currentlyGazedRegion.MainKeyboardRegion, _lightFadeInDeltaValue);

            if (_lastMainKeyboardRegion != currentlyGazedRegion.MainKeyboardRegion)
            {
                _lastMainKeyboardRegion = currentlyGazedRegion.MainKeyboardRegion;
                _elapsedTime = 0;
            }

            _elapsedTime += 1000f / _userSettings.Moonshot.UpdateFrequency;

            if (_elapsedTime < _durationBeforeZoneStartsFadeOut) return;

            // Unlike the left-right mode, this fades every region except the gazed one once the
            // dwell time has passed.
            switch ((int)currentlyGazedRegion.MainKeyboardRegion)
            {
                case 0:
                    _keyboardLightManager.ReduceBrightnessForRegion(1, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(2, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(3, _lightFadeOutDeltaValue);
                    break;
                case 1:
                    _keyboardLightManager.ReduceBrightnessForRegion(0, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(2, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(3, _lightFadeOutDeltaValue);
                    break;
                case 2:
                    _keyboardLightManager.ReduceBrightnessForRegion(0, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(1, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(3, _lightFadeOutDeltaValue);
                    break;
                case 3:
                    _keyboardLightManager.ReduceBrightnessForRegion(0, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(1, _lightFadeOutDeltaValue);
                    _keyboardLightManager.ReduceBrightnessForRegion(2, _lightFadeOutDeltaValue);
                    break;
            }
        }

        private KeyboardRegionState GetCurrentlyGazedKeyboardRegion(Point gazePoint)
        {
            // Splits the normalized X into quarters: below 0.25 gives index 3, below 0.5 gives
            // index 2, below 0.75 gives index 1, and anything else gives index 0. For example, 0.6
            // selects index 1, and values in the -0.05 to 0 margin fall into the first quarter.
            var normalizedX = _normalizer.NormalizedX(gazePoint.X);
            const double fourthOfTheWay = 1.0 / 4.0;

            if (normalizedX < fourthOfTheWay)
                return _keyboardRegionStates[3];
            if (normalizedX < fourthOfTheWay * 2)
                return _keyboardRegionStates[2];
            if (normalizedX < fourthOfTheWay * 3)
                return _keyboardRegionStates[1];

            return _keyboardRegionStates[0];
        }
    }
}
