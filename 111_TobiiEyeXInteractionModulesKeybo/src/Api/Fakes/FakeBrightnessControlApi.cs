/*
 * Stands in for the brightness API in tests: it keeps an in-memory zone list and records each
 * brightness write instead of sending it anywhere. Tests then read back counters and flags. Writes
 * go into a per-zone last-level map and an ordered history of zone IDs, which GetBrightnessForZone
 * and NoZoneHasBeenSetMoreThan query. Zone groups are chosen by matching each zone's Description
 * against ZoneNameDictionary, so a zone with any other description belongs to no group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes
{
    public class FakeBrightnessControlApi : IBrightnessControlApi
    {
        /// <summary>
        /// The constructor and AddZone add the caller's zone objects themselves, so the caller and
        /// this list share the same instances.
        /// </summary>
        private readonly IList<IZone> _zones = new List<IZone>();
        /// <summary>
        /// Maps zone ID to the last level written, so a later write to the same zone overwrites the
        /// earlier one. No code here updates a zone's CurrentBrightness.
        /// </summary>
        private readonly Dictionary<int, int> _zoneHasBeenSet = new Dictionary<int, int>();
        /// <summary>
        /// Holds one entry per zone write, in call order, with duplicates kept. For example, writes
        /// to zones 1, 1 and 2 leave [1, 1, 2].
        /// </summary>
        private readonly IList<int> _zoneHasBeenSetTimes = new List<int>();

        public int GlobalMaxBrightness { get; set; }
        public int TimesTriedToInitialize { get; private set; }
        /// <summary>
        /// Counts calls, not zones: a batch write of three zones adds one here but three IDs to the
        /// history.
        /// </summary>
        public int ApiUpdated;
        private bool _isGoDarkEnabled;
        private bool _isDimAlwaysEnabled;

        public bool IsDimAlwaysEnabled
        {
            get
            {
                return _isDimAlwaysEnabled;
            }
            set
            {
                _isDimAlwaysEnabled = value;
                // Raised on every assignment, even when the value is unchanged; the
                // null-conditional skips the call when no handler is attached.
                DimChanged?.Raise(this, EventArgs.Empty);
            }
        }

        public bool IsGoDarkEnabled
        {
            get
            {
                return _isGoDarkEnabled;
            }
            set
            {
                _isGoDarkEnabled = value;
                GoDarkChanged?.Raise(this, EventArgs.Empty);
            }
        }

        public int GlobalMinBrightness { get; set; }
        public IEnumerable<IZone> Zones => _zones;
        public bool HasBeenInitialized { get; private set; }
        public bool HasBeenReleased { get; set; }
        /// <summary>
        /// Setting this to false makes Initialize throw.
        /// </summary>
        public bool CanBeInitialized { get; set; } = true;

        public FakeBrightnessControlApi(IEnumerable<IZone> zones)
        {
            foreach (var zone in zones)
            {
                _zones.Add(zone);
            }
        }

        public FakeBrightnessControlApi()
        {
        }

        public void Initialize()
        {
            // Counted before the check, so failed attempts are included, and HasBeenInitialized
            // stays false when it throws.
            TimesTriedToInitialize++;

            if (!CanBeInitialized)
            {
                throw new Exception();
            }
            HasBeenInitialized = true;
        }

        public void Release()
        {
            HasBeenReleased = true;
        }

        public IResult SetBrightnessToZone(IZoneBrightness zoneBrightnessInfo)
        {
            ApiUpdated++;
            _zoneHasBeenSet[zoneBrightnessInfo.ZoneID] = zoneBrightnessInfo.BrightnessLevel;
            _zoneHasBeenSetTimes.Add(zoneBrightnessInfo.ZoneID);
            // No result object is returned; the write is only recorded.
            return null;
        }

        public IList<IResult> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightnessInfo)
        {
            ApiUpdated++;
            foreach (var zone in zoneBrightnessInfo)
            {
                _zoneHasBeenSet[zone.ZoneID] = zone.BrightnessLevel;
                _zoneHasBeenSetTimes.Add(zone.ZoneID);
            }
            return null;
        }

        public event EventHandler GoDarkChanged;
        public event EventHandler DimChanged;

        public IList<IZone> GetAllZonesExceptKeyboard()
        {
            // Except uses default equality, which for Zone (no override declared) is reference
            // equality. It matches because the keyboard zones are the same instances drawn from
            // Zones.
            return Zones.Except(GetZonesForKeyboard()).ToList();
        }

        public void AddZone(Zone zone)
        {
            _zones.Add(zone);
        }

        public static FakeBrightnessControlApi CreateApiWithZones(IEnumerable<Zone> zones)
        {
            return new FakeBrightnessControlApi(zones);
        }

        public int GetBrightnessForZone(int zoneId)
        {
            // Gives the last level written, or -1 if the zone was never written. For example,
            // after zone 3 is set to 40 this returns 40 for 3 and -1 for 4.
            try
            {
                return _zoneHasBeenSet[zoneId];
            }
            catch (KeyNotFoundException)
            {
                return -1;
            }
        }

        public static FakeBrightnessControlApi CreateWithDefaultZones()
        {
            return new FakeBrightnessControlApi(DefaultZones){GlobalMaxBrightness = 100};
        }

        /// <summary>
        /// Builds fresh Zone objects on every access, so each API created from it owns separate
        /// instances.
        /// </summary>
        static IEnumerable<IZone> DefaultZones => new List<Zone>
        {
            new Zone { ZoneID = 0, CurrentBrightness = 0, Description = "Keyboard Right", Location = 4 },
            new Zone { ZoneID = 1, CurrentBrightness = 0, Description = "Keyboard Middle Right", Location = 2 },
            new Zone { ZoneID = 2, CurrentBrightness = 0, Description = "Keyboard Middle Left", Location = 2 },
            new Zone { ZoneID = 3, CurrentBrightness = 0, Description = "Keyboard Left", Location = 1 },

            new Zone { ZoneID = 5, CurrentBrightness = 0, Description = "Alienhead", Location = 33554432 },
            new Zone { ZoneID = 6, CurrentBrightness = 0, Description = "Logo", Location = 16 },
            new Zone { ZoneID = 7, CurrentBrightness = 0, Description = "Touchpad", Location = 2 },

            new Zone { ZoneID = 10, CurrentBrightness = 0, Description = "Left Tron", Location = 1 },
            new Zone { ZoneID = 11, CurrentBrightness = 0, Description = "Right Tron", Location = 4 },

            new Zone { ZoneID = 12, CurrentBrightness = 0, Description = "LCD Panel Left", Location = 8 },
            new Zone { ZoneID = 13, CurrentBrightness = 0, Description = "LCD Panel Right", Location = 32 },
            new Zone { ZoneID = 14, CurrentBrightness = 0, Description = "1x5 Macro Keys", Location = 1 }
        };

        /// <summary>
        /// A new dictionary is built on each access, so the lookups below rebuild it once per
        /// comparison. Its values must equal the zone descriptions exactly for a name to find a
        /// zone.
        /// </summary>
        public IDictionary<KeyboardName, string> ZoneNameDictionary => new Dictionary<KeyboardName, string>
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
            {KeyboardName.MacroKeys, "1x5 Macro Keys"}
        };

        private IZone GetZoneByName(KeyboardName name)
        {
            return Zones.SingleOrDefault(p => p.Description.Equals(ZoneNameDictionary[name]));
        }

        private IList<IZone> GetZoneByName(IList<KeyboardName> names)
        {
            // Results follow the order of Zones, not of names, and a zone appears once per
            // matching name. A name missing from the dictionary throws KeyNotFoundException.
            return (from d in Zones from name in names where d.Description.Equals(ZoneNameDictionary[name]) select d).ToList();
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
                }
                );
        }

        /// <summary>
        /// Together with GetZonesForkeyboardAndLogo, this covers all twelve default zones without
        /// overlap.
        /// </summary>
        public IList<IZone> GetZonesForChassiLights()
        {
            return GetZoneByName(new List<KeyboardName>
                {
                    KeyboardName.Alienhead,
                    KeyboardName.LcdPanelLeft,
                    KeyboardName.LcdPanelRight,
                    KeyboardName.LeftTron,
                    KeyboardName.RightTron,
                    KeyboardName.MacroKeys,
                    KeyboardName.Touchpad
                }
                );
        }

        public IList<IZone> GetZonesForKeyboard()
        {
            return GetZoneByName(new List<KeyboardName>
                {
                    KeyboardName.KeyboardLeft,
                    KeyboardName.KeyboardMiddleLeft,
                    KeyboardName.KeyboardMiddleRight,
                    KeyboardName.KeyboardRight
                }
                );
        }

        public bool NoZoneHasBeenSetMoreThan(int maxTimes)
        {
            // First() throws on an empty sequence, so an empty history is answered before
            // grouping.
            if (_zoneHasBeenSetTimes.IsEmpty())
            {
                return true;
            }
            // Compares the most-written zone's count with maxTimes. For history [1, 1, 2] the top
            // count is 2, so maxTimes 1 gives false and 2 gives true.
            return _zoneHasBeenSetTimes.GroupBy(x => x)
                .OrderByDescending(x => x.Count())
                .First().Count() <= maxTimes;
        }
    }
}
