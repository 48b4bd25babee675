/*
 * Builds a region map of the desktop from screen information, for the pointer behaviors.
 * ComputeRegions walks every screen and chooses a pattern. A wide screen in active companion mode
 * is split into one to three vertical slices, the tracked screen into two, and any other screen
 * gets one centered region. Each region stores its work area in pixels and in DIU, the ratio of
 * its screen's physical size to the tracked screen's, the Windows scaling and a horizontal weight.
 * DesktopRegions gathers the per-screen results into a flat list and a map keyed by device name.
 * It also keeps a separate full-screen center region of the tracked screen as the primary region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Contains a list of screen region definitions for a screen
    /// </summary>
    public sealed class ScreenRegions
    {
        public readonly string DeviceName;
        public readonly bool IsTrackedScreen;
        /// <summary>
        /// The pattern that produced Regions, kept so callers can see how this screen was divided.
        /// </summary>
        public readonly ScreenRegion.RegionPattern Pattern;
        public readonly IReadOnlyList<IScreenRegion> Regions;

        public ScreenRegions(string deviceName, bool isTrackedScreen, ScreenRegion.RegionPattern pattern, IReadOnlyList<IScreenRegion> regions)
        {
            DeviceName = deviceName;
            IsTrackedScreen = isTrackedScreen;
            Pattern = pattern;
            Regions = regions;
        }
    }

    /// <summary>
    /// Defines a screen in a numbered grid regardless of orientation (1x1, 1x2, 1x3...)
    /// </summary>
    public class ScreenRegion : IScreenRegion
    {
        public enum RegionPattern
        {
            Center1X1,
            Vertical1X1,
            Vertical1X2,
            Vertical1X3,
        }

        public string ScreenId { get; }
        public Rectangle WorkArea { get; }
        public Rectangle DiuWorkArea { get; }
        public bool Primary { get; }
        public RegionPosition Position { get; }
        public Vector2 Ratio { get; }
        public Vector2 Scaling { get; }
        /// <summary>
        /// Physical screen width divided by the reference width ScreenDimension15.X; for a width of
        /// 692 the weight is 2.0.
        /// </summary>
        public double HorizonalDegreeWeight { get; }

        /// <summary>
        /// rect becomes the pixel WorkArea and scaledRect the DIU work area; the weight defaults to
        /// 1.0 when not given.
        /// </summary>
        public ScreenRegion(string id, Rectangle rect, Rectangle scaledRect, bool primary, RegionPosition regionPosition, Vector2 ratio, Vector2 scaling, double horizonalDegreeWeight=1.0)
        {
            ScreenId = id;
            WorkArea = rect;
            Primary = primary;
            Position = regionPosition;
            Ratio = ratio;
            Scaling = scaling;
            DiuWorkArea = scaledRect;
            HorizonalDegreeWeight = horizonalDegreeWeight;
        }
    }

    /// <summary>
    /// Definition of all screen regions and the companion screen information combined
    /// </summary>
    public sealed class DesktopRegions
    {
        /// <summary>
        /// An empty desktop has an inactive companion, no primary region, no screens, a null
        /// TrackedScreen and HasRegions false.
        /// </summary>
        public DesktopRegions() : this(new CompanionSettings(), null, new List<ScreenRegions>())
        { }

        public DesktopRegions(CompanionSettings companionSettings, IScreenRegion primaryScreenRegion, IReadOnlyList<ScreenRegions> screenRegions)
        {
            Companion = companionSettings;
            PrimaryScreenRegion = primaryScreenRegion;

            var allRegions = new List<IScreenRegion>();
            var regionsPerscreen = new Dictionary<string, ScreenRegions>();

            var isTheTrackedScreenSet = false;
            foreach (var screenRegion in screenRegions)
            {
                // Only the first entry flagged as tracked becomes TrackedScreen; later flagged
                // entries are still listed and mapped but not chosen.
                if (!isTheTrackedScreenSet && screenRegion.IsTrackedScreen)
                {
                    isTheTrackedScreenSet = true;
                    TrackedScreen = screenRegion;
                }

                allRegions.AddRange(screenRegion.Regions);
                // Dictionary.Add throws if two entries share a device name, so device names must
                // be unique and non-null.
                regionsPerscreen.Add(screenRegion.DeviceName, screenRegion);
            }

            // With no flagged entry TrackedScreen stays null, which callers must handle.
            if (!isTheTrackedScreenSet)
            {
                TrackedScreen = null;
            }

            ScreenRegions = allRegions;
            ScreenRegionsPerScreen = regionsPerscreen;
        }

        public ScreenRegions GetRegionsForScreen(string deviceName)
        {
            // An unknown device name yields null rather than throwing.
            ScreenRegionsPerScreen.TryGetValue(deviceName, out var regions);
            return regions;
        }
        
        /// <summary>
        /// Indicates if there is a primary screen region
        /// </summary>
        public bool HasPrimaryRegion => PrimaryScreenRegion != null;

        /// <summary>
        /// Indicates if there are regions defined
        /// </summary>
        public bool HasRegions => ScreenRegionsPerScreen.Count > 0;

        /// <summary>
        /// Companion/Mobile device settings
        /// </summary>
        public CompanionSettings Companion { get; }

        /// <summary>
        /// Primary screen region
        /// </summary>
        public IScreenRegion PrimaryScreenRegion { get; }

        /// <summary>
        /// List of all regions on all screens
        /// </summary>
        public IReadOnlyList<IScreenRegion> ScreenRegions { get; }

        /// <summary>
        /// Map of region lists per screens
        /// </summary>
        public IReadOnlyDictionary<string, ScreenRegions> ScreenRegionsPerScreen { get; }

        /// <summary>
        /// Optimal region definition for the tracked screen (may be null)
        /// </summary>
        public ScreenRegions TrackedScreen { get; }
    }

    /// <summary>
    /// Helper for getting the virtual screen representation
    /// </summary>
    public static class ScreenRegionEnumHelper
    {
        /// <summary>
        /// Reference physical dimensions; only the X component is used, as the divisor for
        /// horizontal weights.
        /// </summary>
        private static readonly Vector2 ScreenDimension15 = new Vector2(346.0, 194.0);

        /// <summary>
        /// Compute the desktop regions
        /// </summary>
        public static DesktopRegions ComputeRegions(CompanionSettings companionSettings, IEnumerable<ScreenInformation> screens, ScreenInformation trackedScreen)
        {
            var screenRegionsList = new List<ScreenRegions>();

            foreach (var screen in screens)
            {
                // A foreach iteration variable cannot be passed by ref, so the screen is copied
                // into a local first.
                var screenLocal = screen;
                // A screen counts as primary by matching device name with the tracked screen, not
                // by any operating-system primary flag.
                var isPrimary = trackedScreen.DeviceName == screen.DeviceName;
                var pattern = GetPattern(ref screenLocal, isPrimary, companionSettings.IsActive, companionSettings.RegionCount);

                var regions = ComputeRegionsForScreen(ref screenLocal, ref trackedScreen, isPrimary, pattern);

                screenRegionsList.Add(new ScreenRegions(screenLocal.DeviceName, isPrimary, pattern, regions));
            }

            // The primary region always covers the whole tracked screen with ratio One,
            // independent of the pattern that screen received in the list.
            var primaryScreenRegion = CreateCenterRegion(ref trackedScreen, true, Vector2.One);

            return new DesktopRegions(companionSettings, primaryScreenRegion, screenRegionsList);
        }

        public static IScreenRegion[] ComputeRegionsForScreen(ref ScreenInformation screen, ref ScreenInformation trackedScreen, bool isPrimary, ScreenRegion.RegionPattern pattern)
        {
            // Ratio of this screen's physical size to the tracked screen's, per axis; the tracked
            // screen itself therefore gets (1, 1).
            var ratio = CalcRatio(screen.PhysicalDimensions, trackedScreen.PhysicalDimensions);
            var regions = CreateRegionsFromPattern(ref screen, isPrimary, ratio, pattern);

            return regions;
        }

        private static ScreenRegion.RegionPattern GetPattern(ref ScreenInformation screen, bool isPrimary, bool isCompanionScreenActive, int companionScreenRegions)
        {
            // Companion patterns apply only to wide screens: a 1920 by 500 work area qualifies
            // since 500 < 960, while 1920 by 1080 does not.
            if (isCompanionScreenActive && screen.WorkArea.Height < (screen.WorkArea.Width / 2))
            {
                return CompanionScreenPattern(companionScreenRegions);
            }

            return isPrimary ? ScreenRegion.RegionPattern.Vertical1X2 : ScreenRegion.RegionPattern.Center1X1;
        }

        /// <summary>
        /// Defines based on number count a screne pattern
        /// </summary>
        /// <param name="screen">Screen information to be used to generate regions from patterns</param>
        /// <param name="isPrimary">Is tracked screen</param>
        /// <param name="pattern">The pattern which should be applied to the screen</param>
        /// <returns>Regions definition for the screen</returns>
        private static IScreenRegion[] CreateRegionsFromPattern(ref ScreenInformation screen, bool isPrimary, Vector2 ratio, ScreenRegion.RegionPattern pattern)
        {
            // Each enum value has a case; the default throws only for a value outside the enum's
            // declared members.
            switch (pattern)
            {

                case ScreenRegion.RegionPattern.Vertical1X1:
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 1);

                case ScreenRegion.RegionPattern.Vertical1X2:
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 2);

                case ScreenRegion.RegionPattern.Vertical1X3:
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 3);

                case ScreenRegion.RegionPattern.Center1X1:
                    return new[] { CreateCenterRegion(ref screen, isPrimary, ratio) };

                default:
                    throw new NotImplementedException("Pattern not implemented");
            }
        }

        private static double ComputeHorizontalDegreesWeight(ref ScreenInformation screen)
        {
            return (screen.PhysicalDimensions.Width / ScreenDimension15.X);
        }

        private static IScreenRegion CreateCenterRegion(ref ScreenInformation screen, bool isPrimary, Vector2 ratio)
        {
            // A center region spans the entire work area and reuses the device name as its id,
            // unlike sliced regions.
            return new ScreenRegion(screen.DeviceName, screen.WorkArea, ComputeDiuArea(ref screen), isPrimary, RegionPosition.Center, ratio, screen.WindowsScaling, ComputeHorizontalDegreesWeight(ref screen));
        }

        private static IScreenRegion[] CreateHorizontalRegions(ref ScreenInformation screen, bool isPrimary, Vector2 ratio, int numberOfRegions)
        {
            var regions = new IScreenRegion[numberOfRegions];
            // Slices split the width evenly and keep the full height; for a width of 1920 and
            // three regions each is 640 wide, starting at X, X+640 and X+1280.
            var width = screen.WorkArea.Width / numberOfRegions;

            var scaledWorkArea = ComputeDiuArea(ref screen);
            var scaledWidth = scaledWorkArea.Width / numberOfRegions;

            for (var i = 0; i < numberOfRegions; i++)
            {
                var s = new Rectangle(screen.WorkArea.X + (width * i), screen.WorkArea.Y, width, screen.WorkArea.Height);
                var scaledRegion = new Rectangle(scaledWorkArea.X + (scaledWidth * i), scaledWorkArea.Y, scaledWidth, scaledWorkArea.Height);
                // Slice ids append the zero-based index to the device name, and every slice of a
                // screen shares the same ratio, scaling and weight.
                regions[i] = new ScreenRegion(screen.DeviceName + "_" + i, s, scaledRegion, isPrimary, GetRegionPosition(i, numberOfRegions), ratio, screen.WindowsScaling, ComputeHorizontalDegreesWeight(ref screen));

            }

            return regions;
        }

        private static Vector2 CalcRatio(Size size, Size referenceSize)
        {
            // For a physical width of 600 against a reference of 300 the X factor is 2; each axis
            // is computed independently.
            var increaseFactorX = size.Width / referenceSize.Width;
            var increaseFactorY = size.Height / referenceSize.Height;

            return new Vector2(increaseFactorX, increaseFactorY);
        }

        /// <summary>
        /// A known companion screen pattern shoud be applied. If there is no well known companion screen we are using
        /// the center pattern 
        /// </summary>
        /// <param name="num">Number of regions</param>
        private static ScreenRegion.RegionPattern CompanionScreenPattern(int num)
        {
            // Only counts 1 to 3 map to vertical slicing; zero, negative or larger counts fall
            // back to a single center region.
            switch (num)
            {
                case 1:
                    return ScreenRegion.RegionPattern.Vertical1X1;
                case 2:
                    return ScreenRegion.RegionPattern.Vertical1X2;
                case 3:
                    return ScreenRegion.RegionPattern.Vertical1X3;
                default:
                    return ScreenRegion.RegionPattern.Center1X1;
            }
        }

        /// <summary>
        /// Traced: with two regions index 0 is Left and 1 is Right; with three, 0 is Left, 1 is
        /// Mid, 2 is Right; a single slice is Left.
        /// </summary>
        private static RegionPosition GetRegionPosition(int position, int count)
        {
            if (position == 0) return RegionPosition.Left;
            if (position == 2) return RegionPosition.Right;
            if (count == 2) return RegionPosition.Right;
            return RegionPosition.Mid;
        }
        
        private static Rectangle ComputeDiuArea(ref ScreenInformation screen)
        {
            // Each of X, Y, width and height is converted separately through the screen's own
            // pixel-to-DIU conversion for its axis.
            return new Rectangle(screen.XPixelToDiu(screen.WorkArea.X), screen.YPixelToDiu(screen.WorkArea.Y), screen.XPixelToDiu(screen.WorkArea.Width), screen.YPixelToDiu(screen.WorkArea.Height));
        }
    }

    /// <summary>
    /// Companion screen settings
    /// </summary>
    public readonly struct CompanionSettings
    {
        public readonly bool IsActive;
        public readonly int RegionCount;

        /// <summary>
        /// The defaults give an inactive companion with zero regions, so GetPattern never picks a
        /// companion pattern.
        /// </summary>
        public CompanionSettings(bool isActive = false, int regionCount = 0)
        {
            IsActive = isActive;
            RegionCount = regionCount;
        }
    }
}
