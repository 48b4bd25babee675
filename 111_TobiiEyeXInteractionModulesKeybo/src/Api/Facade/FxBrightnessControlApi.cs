using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes;
using Zone = Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes.Zone;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class FxBrightnessControlApi : IBrightnessControlApi
    {
        private readonly ILoadBrightnessApiInfo _apiInfo;
        private readonly IList<IZone> _zones = new List<IZone>();

        private dynamic _api;
        private Type _zoneBrightnessType;
        private int _functionKeyId;
        private int _keyboardLeftId;
        private bool _inititalized;

        /// <summary>
        /// Description: always between global min and global max
        /// Governed-by-cyberel-control-center: it just "is"
        /// </summary>
        public int GlobalMaxBrightness
        {
            get
            {
                // Reads from the library when it is loaded; before that a default of 100 is
                // reported.
                return (int) (_api != null ? _api.GlobalMaxBrightness : 100);
            }
            set
            {
                // Can not be set with dll in this version
            }
        }

        /// <summary>
        /// Description: is it always possible to see the keyboard even though the screen saver or go dark has kicked in?
        /// Governed-by-cyberel-control-center: Gaming mode
        /// </summary>
        public bool IsDimAlwaysEnabled
        {
            get
            {
                // Cast needed because the dynamic conditional yields object; false before the
                // library loads.
                return (bool) (_api != null ? _api.IsDimAlwaysEnabled : false);
            }
        }

        /// <summary>
        /// Description: Screen save has kicked in.
        /// Governed-by-cyberel-control-center: Enable Show Light on Go Dark
        /// </summary>
        public bool IsGoDarkEnabled
        {
            get
            {
                return (bool) (_api != null ? _api.IsGoDarkEnabled : false);
            }
        }

        /// <summary>
        /// Description: always between max and min, indicating the darkest allowed keyboard brightness
        /// Governed-by-cyberel-control-center: The setting you use to set the backlighting brightness.
        /// </summary>
        public int GlobalMinBrightness { get; set; }

        public IEnumerable<IZone> Zones
        {
            get
            {
                return _zones;
            }
        }

        public event EventHandler GoDarkChanged
        {
            add
            {
                // Handlers added before Initialize has loaded the library are silently dropped and
                // never attached later.
                if (_api != null)
                {
                    _api.GoDarkChanged += value;
                }
            }
            remove
            {
                if (_api != null)
                {
                    _api.GoDarkChanged -= value;
                }
            }
        }

        public event EventHandler DimChanged
        {
            add
            {
                if (_api != null)
                {
                    _api.DimChanged += value;
                }
            }
            remove
            {
                if (_api != null)
                {
                    _api.DimChanged -= value;
                }
            }
        }

        #region Helpers
        /// <summary>
        /// Starts at construction time, so a NotInitialized error within the first 3 seconds does
        /// not reinitialize.
        /// </summary>
        private DateTime _reinitialized = DateTime.UtcNow;
        private readonly TimeSpan _reinitializeTimeout = TimeSpan.FromSeconds(3);
        #endregion

        public FxBrightnessControlApi(ILoadBrightnessApiInfo apiInfo)
        {
            _apiInfo = apiInfo;
        }

        private object _lockObject = new object();

        /// <summary>
        /// Description: Initializes API, should always work when loaded
        /// Governed-by-cyberel-control-center: -
        /// </summary>
        public void Initialize()
        {
            // The lock and the _inititalized flag make loading run once even with concurrent
            // callers; a failed attempt leaves the flag false, so a later call tries again.
            lock (_lockObject)
            {
                if (!_inititalized)
                {
                    try
                    {
                        // Path and DllName are joined by plain concatenation, so Path needs its
                        // own trailing separator.
                        var assembly = System.Reflection.Assembly.LoadFrom(_apiInfo.Path + _apiInfo.DllName);

                        // First throws when no exported type matches, and that lands in the catch
                        // below with the object left uninitialized.
                        _api = Activator.CreateInstance(assembly.GetExportedTypes().First(n => n.Name == _apiInfo.Name));

                        _zoneBrightnessType = assembly.GetExportedTypes().First(n => n.Name == "ZoneBrightness");

                       
                        _api.Initialize();

                        // _zones is cleared only after the library's Initialize succeeds, so a
                        // failure before this point keeps any zones already collected.
                        _zones.Clear();
                        GlobalMinBrightness = _api.GlobalMinBrightness;

                        var allZones = _api.Zones;

                        //Since the dll does not work "as expected", we ned to save the id´s
                        // so that we can set up to SetBrightnessToZones for all instances of the same keyboard
                        foreach (dynamic z in allZones)
                        {
                            // The left keyboard zone is both recorded by id and still added to
                            // _zones, unlike the macro-key zone, which is only recorded.
                            if (z.Description == ZoneNameDictionary[KeyboardName.KeyboardLeft])
                            {
                                _keyboardLeftId = z.ZoneID;
                            }

                            if (z.Description == ZoneNameDictionary[KeyboardName.MacroKeys])
                            {
                                _functionKeyId = z.ZoneID;
                                // Enumeration stops at the macro-key zone, so that zone and every
                                // zone the library lists after it never enter _zones; only its id
                                // is kept for the paired write in SetBrightnessToZone.
                                break;
                            }                            

                            _zones.Add(new Zone()
                            {
                                ZoneID = z.ZoneID,
                                Description = z.Description,
                                CurrentBrightness = z.BrightnessLevel
                            });
                        }

                        _inititalized = true;
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and swallowed; callers learn of failure only through
                        // _api or _zones staying empty.
                        this.LogError("Initialize - Unable to...", e);
                    }
                }
            }
        }

        /// <summary>
        /// Description: Release all resources associated with DLL
        /// Governed-by-cyberel-control-center: -
        /// </summary>
        public void Release()
        {
            
        }

        /// <summary>
        /// Description: Set brightness of one zone, 0 is dark, GlobalMaxBrightness is most bright. Has not yet any effect before the next command is sent.
        /// Governed-by-cyberel-control-center: No, since this is change that the enduser may do on the keyboard physically by pushing "tab".
        /// This API set zone function must be blocked when zone State is in Changed by Cyberel Control Center (enum LightZoneStates.Changed = 1). Otherwise, undefined behaviors may occur as two users are using the API at the same time.
        /// </summary>
        /// <param name="zoneBrightnessInfo">Zone to set brightness </param>
        /// <returns></returns>
        public IResult SetBrightnessToZone(IZoneBrightness zoneBrightnessInfo)
        {
            // Work around, change when Cyberel has fixed their api
            if (zoneBrightnessInfo.ZoneID == _functionKeyId || zoneBrightnessInfo.ZoneID == _keyboardLeftId)
            {
                // The left keyboard and macro-key zones are written together with the same level,
                // whichever of the two ids was requested, so they always end up at equal
                // brightness.
                var zFunctionKeys = Activator.CreateInstance(_zoneBrightnessType, _keyboardLeftId,
                    zoneBrightnessInfo.BrightnessLevel);
                
                var zKeyboardLeft = Activator.CreateInstance(_zoneBrightnessType, _functionKeyId,
                    zoneBrightnessInfo.BrightnessLevel);
             
                var toReturn = new BrightnessApiResult(_api.SetBrightnessToZone(zFunctionKeys));

                var brightnessApiResult = new BrightnessApiResult(_api.SetBrightnessToZone(zKeyboardLeft));

                // When the first write succeeds, the second write's result is returned; when it
                // fails, the first failure is returned. No reinitialize check runs on this paired
                // path.
                if (toReturn.Success)
                {
                    return brightnessApiResult;
                }

                return toReturn;
            }

            // Zone id and level are passed to the library's ZoneBrightness constructor in that
            // order.
            var z = Activator.CreateInstance(_zoneBrightnessType, zoneBrightnessInfo.ZoneID,
                zoneBrightnessInfo.BrightnessLevel);

            var result = new BrightnessApiResult(_api.SetBrightnessToZone(z));

            // Only the single-zone path can trigger a library reinitialize.
            ReInitializeIfNeeded(result);

            return result;
        }

        /// <summary>
        /// Description: Set brightness of zones with the same brightness, 0 is dark, GlobalMaxBrightness is most bright. Has not yet any effect before the next command is sent.
        /// Governed-by-cyberel-control-center: No, since this is change that the enduser may do on the keyboard physically by pushing "tab".
        /// </summary>
        /// <param name="zoneBrightnessInfo">Zones to set brightness </param>
        /// <returns></returns>
        public IList<IResult> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightnessInfo)
        {
            var toReturn = new List<IResult>();

            // Zones are written one by one in input order; each result sits at the same index as
            // its input.
            foreach (var zoneBrightness in zoneBrightnessInfo)
            {
                toReturn.Add(SetBrightnessToZone(zoneBrightness));
            }

            return toReturn;
        }

        /// <summary>
        /// A new dictionary is built on every access, including inside per-zone loops.
        /// </summary>
        private IDictionary<KeyboardName, string> ZoneNameDictionary
        {
            get
            {
                // Strings must match the library's zone descriptions exactly, since lookups use
                // ordinal string equality.
                return new Dictionary<KeyboardName, string>
                {
                    {KeyboardName.KeyboardRight, "Keyboard Right"},
                    {KeyboardName.KeyboardMiddleRight, "Keyboard Middle Right"},
                    {KeyboardName.KeyboardMiddleLeft, "Keyboard Middle Left"},
                    {KeyboardName.KeyboardLeft, "Keyboard Left"},
                    {KeyboardName.Alienhead, "Alienhead"},
                    {KeyboardName.Logo, "Logo"},
                    {KeyboardName.Touchpad, "Touchpad"},
                    {KeyboardName.LeftTron, "Left Tron"},
                    {KeyboardName.RightTron, "Right Tron"},
                    {KeyboardName.LcdPanelLeft, "LCD Panel Left"},
                    {KeyboardName.LcdPanelRight, "LCD Panel Right"},
                    {KeyboardName.MacroKeys, "1x5 Macro Keys"},
                };
            }
        }

        private IList<IZone> GetZoneByName(IList<KeyboardName> names)
        {
            // Returns every zone whose description matches any of the names, ordered by zone and
            // not by name; an unmatched name simply contributes nothing.
            return (from d in Zones.SelectMany(d => names, (d, name) => new {d, name}) where d.d.Description.Equals(ZoneNameDictionary[d.name]) select d.d).ToList();   
        }

        public IList<IZone> GetZonesForkeyboardAndLogo()
        {
            return GetZoneByName(new List<KeyboardName>
            {
                KeyboardName.Logo,
                KeyboardName.KeyboardLeft,
                KeyboardName.KeyboardMiddleLeft,
                KeyboardName.KeyboardMiddleRight,
                KeyboardName.KeyboardRight
            });
        }

        public IList<IZone> GetZonesForChassiLights()
        {
            return GetZoneByName(new List<KeyboardName>
            {
                KeyboardName.Alienhead,
                KeyboardName.LcdPanelLeft,
                KeyboardName.LcdPanelRight,
                KeyboardName.LeftTron,
                KeyboardName.RightTron,
                KeyboardName.Touchpad
            });
        }

        public IList<IZone> GetZonesForKeyboard()
        {
            return GetZoneByName(new List<KeyboardName>
            {
                KeyboardName.KeyboardLeft,
                KeyboardName.KeyboardMiddleLeft,
                KeyboardName.KeyboardMiddleRight,
                KeyboardName.KeyboardRight
            });
        }

        public IList<IZone> GetAllZonesExceptKeyboard()
        {
            // Except relies on reference equality unless IZone defines its own equality, which
            // works here because both sides come from the same _zones instances.
            return Zones.Except(GetZonesForKeyboard()).ToList();
        }

        /// <summary>
        /// Needed to update zones of Cyberel Full Spec
        /// </summary>
        void ReInitializeIfNeeded(BrightnessApiResult result)
        {
            // An unsupported-device error reinitializes on every call, while NotInitialized does
            // so at most once per 3-second window measured from the last reinitialize or from
            // construction.
            if (result.ErrorCode == BrightnessApiErrorCodes.DeviceDoesNotSupportBrightnessControl ||
                                (result.ErrorCode == BrightnessApiErrorCodes.NotInitialized &&
                                 DateTime.UtcNow.Subtract(_reinitialized) > _reinitializeTimeout))
            {
                _reinitialized = DateTime.UtcNow;
                // This calls the library's own Initialize, not this class's Initialize, so _zones,
                // GlobalMinBrightness and the stored ids are not rebuilt.
                _api?.Initialize();
            }
        }
    }
}
