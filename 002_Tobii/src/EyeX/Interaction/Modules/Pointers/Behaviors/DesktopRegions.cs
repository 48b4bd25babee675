/*
 * Combines per-screen region sets into one read-only desktop view. The constructor walks the
 * supplied sets once. It flattens every region into ScreenRegions, indexes each set by device
 * name, and keeps the tracked screen.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    using System.Collections.Generic;

    public sealed class DesktopRegions
    {
        public DesktopRegions()
            : this(null, new List<ScreenRegions>()) { }

        public DesktopRegions(IScreenRegion primaryScreenRegion, IReadOnlyList<ScreenRegions> screenRegions)
        {
            PrimaryScreenRegion = primaryScreenRegion;

            var regions = new List<IScreenRegion>();
            var screenRegionsMap = new Dictionary<string, ScreenRegions>();
            var foundPrimaryScreen = false;

            foreach (var screenRegion in screenRegions)
            {
                // Only the first set flagged as tracked becomes TrackedScreen; later flagged sets
                // still add their regions but never replace it.
                if (!foundPrimaryScreen && screenRegion.IsTrackedScreen)
                {
                    foundPrimaryScreen = true;
                    TrackedScreen = screenRegion;
                }
                regions.AddRange(screenRegion.Regions);
                // Dictionary.Add throws when two sets share a device name.
                screenRegionsMap.Add(screenRegion.DeviceName, screenRegion);
            }

            if (!foundPrimaryScreen)
                TrackedScreen = null;

            ScreenRegions = regions;
            ScreenRegionsPerScreen = screenRegionsMap;
        }

        public ScreenRegions GetRegionsForScreen(string deviceName)
        {
            // TryGetValue leaves result at its default when the name is unknown, so callers get
            // that default instead of an exception.
            ScreenRegionsPerScreen.TryGetValue(deviceName, out var result);

            return result;
        }

        public bool HasPrimaryRegion => PrimaryScreenRegion != null;
        public bool HasRegions => ScreenRegionsPerScreen.Count > 0;

        public IScreenRegion PrimaryScreenRegion { get; }

        public IReadOnlyList<IScreenRegion> ScreenRegions { get; }

        public IReadOnlyDictionary<string, ScreenRegions> ScreenRegionsPerScreen { get; }

        public ScreenRegions TrackedScreen { get; }
    }
}
