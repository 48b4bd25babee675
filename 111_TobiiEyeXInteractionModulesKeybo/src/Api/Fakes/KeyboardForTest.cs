/*
 * Simulates a brightness-control keyboard in memory for tests. GenerateApiForTesting creates
 * NumberOfZones zones, brightness writes are stored on those zones, and assigning the go-dark and
 * dim flags raises change events. NumberOfZones must be set before generation, and Initialize must
 * run before any brightness write, or SetBrightnessToZone throws. The grouping helpers match zone
 * descriptions against a fixed name table, and generated zones ("Zone: n") match none of its
 * texts.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Tobii.EyeX.Common.Extensions;
    using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;

    public class KeyboardForTest : IBrightnessControlApi
    {
        /// <summary>
        /// Backing list for Zones, filled only by GenerateZonesForTest. Entries are appended and
        /// never removed, so generating twice leaves duplicate IDs.
        /// </summary>
        private readonly IList<Zone> _zones = new List<Zone>();

        /// <summary>
        /// Set by Initialize and cleared by Release. Only SetBrightnessToZone checks it, through
        /// VerifyInitialized.
        /// </summary>
        private bool _initialized;

        private bool _isGoDarkEnabled;

        private bool _isDimAlwaysEnabled;

        /// <summary>
        /// Read only when GenerateApiForTesting runs; changing it afterwards neither adds nor
        /// removes zones.
        /// </summary>
        public int NumberOfZones { get; set; }

        public int GlobalMaxBrightness { get; set; }

        public bool IsDimAlwaysEnabled
        {
            get
            {
                return _isDimAlwaysEnabled;
            }

            set
            {
                _isDimAlwaysEnabled = value;
                // The value is stored before the event fires, so handlers read the new state. The
                // event fires on every assignment, even when the value is unchanged.
                DimChanged?.Raise(this, EventArgs.Empty);
            }
        }

        public int GlobalMinBrightness { get; set; }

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

        public IEnumerable<IZone> Zones
        {
            get
            {
                // Returns the live list itself, so callers also see zones added by a later
                // generation.
                return _zones;
            }
        }

        public void Initialize()
        {
            _initialized = true;
        }

        public void Release()
        {
            _initialized = false;
        }

        public IResult SetBrightnessToZone(IZoneBrightness zoneBrightnessInfo)
        {
            VerifyInitialized();
            // First throws if no zone has the ID. When IDs are duplicated, only the earliest zone
            // gets the new level.
            _zones.First(z => z.ZoneID == zoneBrightnessInfo.ZoneID).CurrentBrightness = zoneBrightnessInfo.BrightnessLevel;
            return new BrightnessApiResult { Success = true };
        }

        /// <summary>
        /// Writes happen in input order. An exception on any item stops the loop, leaving earlier
        /// zones changed and the collected results discarded. An empty input returns an empty list
        /// without any initialization check.
        /// </summary>
        public IList<IResult> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightnessInfo)
        {
            var result = new List<IResult>();
            foreach (var zoneInfo in zoneBrightnessInfo)
            {
                result.Add(SetBrightnessToZone(zoneInfo));
            }

            return result;
        }

        public event EventHandler GoDarkChanged;
        public event EventHandler DimChanged;

        /// <summary>
        /// Builds a new dictionary on each access. Its texts are compared with zone descriptions,
        /// and an enum value absent from it makes the indexer throw.
        /// </summary>
        private IDictionary<KeyboardName, string> ZoneNameDictionary
        {
            get
            {
                return
                   new Dictionary<KeyboardName, string>
                   {
                       { KeyboardName.KeyboardRight,       "Keyboard Right"     },
                       { KeyboardName.KeyboardMiddleRight, "Keyboard Middle Right" },
                       { KeyboardName.KeyboardMiddleLeft,  "Keyboard Middle Left"  },
                       { KeyboardName.KeyboardLeft,        "Keyboard Left"        },
                       { KeyboardName.Alienhead,           "Alienhead"           },
                       { KeyboardName.Logo,                "Logo"                },
                       { KeyboardName.Touchpad,            "Touchpad"            },
                       { KeyboardName.LeftTron,            "Left Tron"            },
                       { KeyboardName.RightTron,           "Right Tron"           },
                       { KeyboardName.LcdPanelLeft,        "LCD Panel Left"        },
                       { KeyboardName.LcdPanelRight,       "LCD Panel Right"       },
                       { KeyboardName.MacroKeys,          "1x5 Macro Keys"           }
                   };
            }
        }

        private IZone GetZoneByName(KeyboardName name)
        {
            // Yields null when no description matches and throws when more than one zone matches.
            return this.Zones.SingleOrDefault(p => p.Description.Equals(ZoneNameDictionary[name]));
        }

        private IList<IZone> GetZoneByName(IList<KeyboardName> names)
        {
            // Pairs every zone with every requested name and keeps each zone whose description
            // equals that name's text. Output order therefore follows the zone list, not the order
            // of the names.
            return
              this.Zones
                  .SelectMany(d => names, (d, name) =>
                    new
                    {
                      d,
                      name
                    })
                  .Where(@t => @t.d.Description.Equals(ZoneNameDictionary[@t.name]))
                  .Select(@t => @t.d)
                  .ToList();
        }

        public IList<IZone> GetZonesForkeyboardAndLogo()
        {
            return
                this.GetZoneByName(
                    new List<KeyboardName>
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
            return
                this.GetZoneByName(
                    new List<KeyboardName>
                    {
                        KeyboardName.Alienhead,

                        KeyboardName.LcdPanelLeft,

                        KeyboardName.LcdPanelRight,

                        KeyboardName.LeftTron,

                        KeyboardName.RightTron,

                        KeyboardName.MacroKeys,

                        KeyboardName.Touchpad
                    });
        }

        public IList<IZone> GetZonesForKeyboard()
        {
            return
              this.GetZoneByName(
                new List<KeyboardName>
                {
                  KeyboardName.KeyboardLeft,

                  KeyboardName.KeyboardMiddleLeft,

                  KeyboardName.KeyboardMiddleRight,

                  KeyboardName.KeyboardRight,
                });
        }

        /// <summary>
        /// Except also drops duplicate entries. With generated zones no keyboard name matches, so
        /// the whole distinct zone list comes back.
        /// </summary>
        public IList<IZone> GetAllZonesExceptKeyboard()
        {
            return this.Zones.Except(this.GetZonesForKeyboard()).ToList();
        }

        /// <summary>
        /// Example: with NumberOfZones = 3, zones with IDs 0, 1 and 2 are appended, each at
        /// brightness 0 and described "Zone: 0" to "Zone: 2". A second call appends another such
        /// set.
        /// </summary>
        public KeyboardForTest GenerateApiForTesting()
        {
            this.GenerateZonesForTest(this.NumberOfZones);
            return this;
        }

        public IBrightnessControlApi GenerateAndInitializeApiForTest()
        {
            this.GenerateApiForTesting();
            // Initialize runs after generation, so the returned instance accepts brightness writes
            // at once.
            this.Initialize();
            return this;
        }

        private void GenerateZonesForTest(int numberOfZones)
        {
            for (int zoneId = 0; zoneId < numberOfZones; zoneId++)
            {
                // Location and ZoneID both take the loop index, so a zone's ID equals its position
                // within one generated batch.
                _zones.Add(new Zone { CurrentBrightness = 0, Description = string.Format("Zone: {0}", zoneId), Location = zoneId, ZoneID = zoneId });
            }
        }

        public int CurrentBrightnessForZone(int zoneId)
        {
            // Reads the first zone with the ID, the same zone SetBrightnessToZone updates. It
            // throws if no zone has the ID and does not require initialization.
            return this._zones.First(z => z.ZoneID == zoneId).CurrentBrightness;
        }

        private void VerifyInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
