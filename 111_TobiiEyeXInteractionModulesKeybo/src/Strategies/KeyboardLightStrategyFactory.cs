/*
 * Creates each keyboard light strategy lazily, caches one instance of each, and passes initialise
 * and halt calls on to whichever strategies have been created so far. It also acts as the presence
 * source by passing Current, Run and Stop through to the wrapped presence checker, which every
 * strategy it builds shares. The controller fetches the strategies in its constructor, then calls
 * Inititialize and Run, and on halt calls Release and then Stop.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class KeyboardLightStrategyFactory : IKeyboardLightStrategyFactory, ICheckPresence
    {
        private readonly ICheckPresence _checkPresence;
        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IUserSettings _userSettings;
        private readonly IScreenInfo _screenInfo;
        private readonly ITimestamper _timestamper;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IEyeTrackingScreenBoundsProvider _screenBoundsProvider;
        private ZoneStrategy _zoneStrategy;
        private PresenceStrategy _presenceStrategy;
        private GazeStrategy _gazeStrategy;
        private PresenceStrategy _allZonesExceptKeyboardExceptKeyboard;

        /// <summary>
        /// Rebuilt on every access. It holds null for any strategy whose accessor has not yet been
        /// called, which is why the loops below use null-conditional calls.
        /// </summary>
        private IEnumerable<IKeyboardLightStrategy> Strategies => new List<IKeyboardLightStrategy> { _zoneStrategy, _presenceStrategy, _gazeStrategy, _allZonesExceptKeyboardExceptKeyboard };

        public KeyboardLightStrategyFactory(ICheckPresence checkPresence, IGazeManager gazeManager, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IUserSettings userSettings, IScreenInfo screenInfo, IEyeTrackingScreenBoundsProvider screenBoundsProvider, ITimestamper timestamper, IStatisticsRecorder statisticsRecorder)
        {
            _checkPresence = checkPresence;
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _userSettings = userSettings;
            _screenInfo = screenInfo;
            _timestamper = timestamper;
            _statisticsRecorder = statisticsRecorder;
            _screenBoundsProvider = screenBoundsProvider;
        }

        public IKeyboardLightStrategy EnlightZoneAtGaze()
        {
            // Builds its own ScreenInfo from the eye-tracking screen and bounds providers, while
            // GazeStrategy is given the injected _screenInfo instead.
            return _zoneStrategy ?? (_zoneStrategy = new ZoneStrategy(_gazeManager, new ScreenInfo(_eyeTrackingScreenProvider, _screenBoundsProvider), _timestamper, _checkPresence, _userSettings, _statisticsRecorder));
        }

        public IKeyboardLightStrategy PresenceStrategy()
        {
            return _presenceStrategy ?? (_presenceStrategy = new PresenceStrategy(_checkPresence, _userSettings, _statisticsRecorder));
        }

        public IKeyboardLightStrategy GazeStrategy()
        {
            return _gazeStrategy ?? (_gazeStrategy = new GazeStrategy(_checkPresence, _gazeManager, _userSettings, _screenInfo, _statisticsRecorder));
        }

        public IKeyboardLightStrategy EverythingExceptKeyboardOnPresence()
        {
            // A second PresenceStrategy instance with its own cache field, so it and
            // PresenceStrategy() never return the same object.
            return _allZonesExceptKeyboardExceptKeyboard ?? (_allZonesExceptKeyboardExceptKeyboard = new PresenceStrategy(_checkPresence, _userSettings, _statisticsRecorder) {ExcludeKeyboard = true});
        }

        public void Inititialize(IKeyboardLightManager keyboardLightManager)
        {
            foreach (var keyboardLightStrategy in Strategies)
            {
                // Each created strategy gets the same light manager; a strategy that has not been
                // created yet is skipped and never initialised later by this call.
                keyboardLightStrategy?.Initialize(keyboardLightManager);
            }
        }

        public void Release()
        {
            foreach (var keyboardLightStrategy in Strategies)
            {
                // Halts each created strategy but keeps the cached fields, so a later Inititialize
                // reuses the same instances.
                keyboardLightStrategy?.Halt();
            }
        }

        public UserPresence Current => _checkPresence.Current;

        public void Run()
        {
            // Run and Stop control the single presence checker that all the strategies read.
            _checkPresence.Run();
        }

        public void Stop()
        {
            _checkPresence.Stop();
        }
    }
}
