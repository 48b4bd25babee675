/*
 * Remembers the last level sent for each zone ID and returns only the requests whose level is new
 * or different, recording each one as it goes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class ZoneBrightnessCache : IZoneBrightnessCache
    {
        private readonly Dictionary<int, int> _zoneBrightness = new Dictionary<int, int>();

        public IEnumerable<IZoneBrightness> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightness)
        {
            var changedZones = new List<IZoneBrightness>();
            // The filter runs lazily inside the loop, so a repeated zone ID later in the same
            // input is compared with the level just stored. For example, zone 3 at 40 followed by
            // zone 3 at 40 yields only the first.
            foreach (var zone in
                zoneBrightness.Where(zone => !_zoneBrightness.ContainsKey(zone.ZoneID) ||
                                        !(_zoneBrightness[zone.ZoneID] == zone.BrightnessLevel)))
            {
                changedZones.Add(zone);
                _zoneBrightness[zone.ZoneID] = zone.BrightnessLevel;
            }

            return changedZones;
        }

        public void ResetCache()
        {
            _zoneBrightness.Clear();
        }
    }
}
