/*
 * Batches zone brightness requests and forwards them to an inner API at a fixed rate. Set calls
 * only store the newest level per zone ID under a lock, and they return the last flush's result.
 * Each timer tick drains that store, keeps the levels the cache reports as changed and sends them,
 * and every so often clears the cache. Initialize starts the ticking; Release stops it and
 * releases the inner API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class ThrottledFxBrightnessControlApi : IBrightnessControlApi
    {
        private readonly IBrightnessControlApi _api;
        private readonly IUserSettings _userSettings;
        private readonly IZoneBrightnessCache _zoneBrightnessCache;
        private readonly ITimer _timer;
        /// <summary>
        /// Number of ticks allowed before the cache is cleared, read once from settings here.
        /// </summary>
        private int _clearCacheCount;
        private int _cacheCount;
        private bool _isReleased;
        
        /// <summary>
        /// Pending levels keyed by zone ID; a newer unsent request for a zone replaces the older
        /// one.
        /// </summary>
        private readonly IDictionary<int, IZoneBrightness> _zones = new Dictionary<int, IZoneBrightness>();
        private readonly object _lockObject = new object();
        /// <summary>
        /// Starts as success so callers before the first flush see success; afterwards it holds the
        /// last flush's outcome.
        /// </summary>
        private IResult _result = new BrightnessApiResult { Success = true };

        public ThrottledFxBrightnessControlApi(IBrightnessControlApi api,
            IUserSettings userSettings, ITimerFactory timer, 
            IZoneBrightnessCache zoneBrightnessCache)
        {
            _api = api;
            _userSettings = userSettings;
            _clearCacheCount = _userSettings.Moonshot.ApiClearCacheCount;
            _zoneBrightnessCache = zoneBrightnessCache;
            _timer = timer.CreateTimer();
            
            _api.GoDarkChanged += (o, args) =>
            {
                GoDarkChanged?.Invoke(o, args);
            };

            _api.DimChanged += (o, args) =>
            {
                DimChanged?.Invoke(o, args);
            };

            _timer.Tick += _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stops further ticks while this batch is sent; the timer is re-enabled at the end
            // unless released.
            _timer.IsEnabled = false;
            _cacheCount++;
            var zones = new List<IZoneBrightness>();

            lock (_lockObject)
            {
                zones.AddRange(_zones.Values);
                _zones.Clear();
            }

            // For example, with pending zones 1 at 50 and 2 at 80 and the cache already holding 1
            // at 50, only zone 2 is sent.
            var zonesWithChangedBrightness =
                _zoneBrightnessCache.SetBrightnessToZones(zones).ToList();
            if (!zonesWithChangedBrightness.IsEmpty())
            {
                var result = _api.SetBrightnessToZones(zonesWithChangedBrightness);
                // A failing result is chosen over a success; the value is null if the inner call
                // returned null or an empty list.
                _result = result?.FirstOrDefault(z=> !z.Success) ?? result?.FirstOrDefault();
            }

            // With a count of 10 the cache clears on the 11th tick, so the next batch resends its
            // zones even if their levels are unchanged.
            if (_cacheCount > _clearCacheCount)
            {
                _zoneBrightnessCache.ResetCache();
                _cacheCount = 0;
            }
            // Uses the same lock as Release, so a tick that finishes after Release leaves the
            // timer off.
            lock (_lockObject)
            {
                if (!_isReleased)
                {
                    _timer.IsEnabled = true;
                }
            }
        }

        public int GlobalMaxBrightness => _api.GlobalMaxBrightness;

        public bool IsDimAlwaysEnabled => _api.IsDimAlwaysEnabled;
        public bool IsGoDarkEnabled => _api.IsGoDarkEnabled;

        public event EventHandler GoDarkChanged;
        public event EventHandler DimChanged;
        public int GlobalMinBrightness => _api.GlobalMinBrightness;
        public IEnumerable<IZone> Zones => _api.Zones;

        public void Initialize()
        {
            _timer.Interval = TimeSpan.FromMilliseconds(_userSettings.Moonshot.ApiUpdateFrequencyMs);
            _api.Initialize();
            lock (_lockObject)
            {
                _isReleased = false;
            }
            _timer.StartTimer();
            _timer.IsEnabled = true;
        }

        public void Release()
        {
            lock (_lockObject)
            {
                _isReleased = true;
                _timer.StopTimer();
                _timer.IsEnabled = false;
            }
            _api.Release();
        }

        public IResult SetBrightnessToZone(IZoneBrightness zoneBrightnessInfo)
        {
            lock (_lockObject)
            {
                // Only queues the level; the result returned comes from an earlier flush, not from
                // this request.
                _zones[zoneBrightnessInfo.ZoneID] = zoneBrightnessInfo;
                return _result;
            }
        }

        public IList<IResult> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightnessInfo)
        {
            lock (_lockObject)
            {
                foreach (var zoneBrightness in zoneBrightnessInfo)
                {
                    _zones[zoneBrightness.ZoneID] = zoneBrightness;
                }
            }
            // Returns one result no matter how many zones were queued.
            return new List<IResult> {_result };
        }

        public IList<IZone> GetZonesForkeyboardAndLogo()
        {
            return _api.GetZonesForkeyboardAndLogo();
        }

        public IList<IZone> GetZonesForChassiLights()
        {
            return _api.GetZonesForChassiLights();
        }

        public IList<IZone> GetZonesForKeyboard()
        {
            return _api.GetZonesForKeyboard();
        }

        public IList<IZone> GetAllZonesExceptKeyboard()
        {
            return _api.GetAllZonesExceptKeyboard();
        }
    }
}
