/*
 * Builds the region layout of a desktop from display information. ComputeRegions gives the tracked
 * screen two side-by-side slices and every other screen one center region. It sizes each screen
 * against the tracked screen's physical dimensions and wraps all sets in a DesktopRegions. Each
 * region carries its pixel work area, the same area passed through the screen's XPixelToDiu and
 * YPixelToDiu, and a width weight against a fixed reference size.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    using System.Collections.Generic;
    using Tobii.Tech.NETCommon.Displays;
    using Tobii.Tech.NETCommon.Mathematics;

    public static class ScreenRegionEnumHelper
    {
        /// <summary>
        /// Only the X component is used, as the divisor for the horizontal weight.
        /// </summary>
        private static readonly Vector2 ScreenDimension15 = new Vector2(346, 194);

        public static  DesktopRegions ComputeRegions(IEnumerable<ScreenInformation> screens, ScreenInformation trackedScreen)
        {
            var screenRegionInfo = new List<ScreenRegions>();
            foreach (var screen in screens)
            {
                // The copy is needed because a foreach iteration variable cannot be passed by ref.
                var aScreen = screen;
                // Screens are matched to the tracked screen by device name only.
                var isTrackedScreen = trackedScreen.DeviceName == screen.DeviceName;
                var pattern = GetPattern(ref aScreen, isTrackedScreen);
                var regions = ComputeRegionsForScreen(ref aScreen, ref trackedScreen, isTrackedScreen, pattern);
                screenRegionInfo.Add(new ScreenRegions(aScreen.DeviceName, isTrackedScreen, pattern, regions));
            }
            // The primary region is the tracked screen's whole work area at ratio One, alongside
            // its two slices.
            return new DesktopRegions(CreateCenterRegion(ref trackedScreen, true, Vector2.One), screenRegionInfo);
        }

        public static IScreenRegion[] ComputeRegionsForScreen(ref ScreenInformation screen, ref ScreenInformation trackedScreen, bool isPrimary, ScreenRegion.RegionPattern pattern)
        {
            // Ratio is this screen's physical size over the tracked screen's, so the tracked
            // screen gets (1,1); a screen twice as wide and twice as tall gives (2,2).
            return CreateRegionsFromPattern(ref screen, isPrimary, CalcRatio(screen.PhysicalDimensions, trackedScreen.PhysicalDimensions), pattern);
        }

        private static ScreenRegion.RegionPattern GetPattern(ref ScreenInformation screen, bool isPrimary)
        {
            return isPrimary ? ScreenRegion.RegionPattern.Vertical1X2 : ScreenRegion.RegionPattern.Center1X1;
        }

        private static IScreenRegion[] CreateRegionsFromPattern(ref ScreenInformation screen, bool isPrimary, Vector2 ratio, ScreenRegion.RegionPattern pattern)
        {
            switch (pattern)
            {
                case ScreenRegion.RegionPattern.Vertical1X1:// 1 x 1 Horizontal
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 1);
                case ScreenRegion.RegionPattern.Vertical1X2:// 1 x 2 Horizontal
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 2);
                case ScreenRegion.RegionPattern.Vertical1X3:// 1 x 3 Horizontal
                    return CreateHorizontalRegions(ref screen, isPrimary, ratio, 3);
                case ScreenRegion.RegionPattern.Center1X1:// 1 x 1 Center
                    return new[]
                    {
                        CreateCenterRegion(ref screen, isPrimary, ratio)
                    };
                default:
                    // This branch is reached only for values outside the four named patterns;
                    // GetPattern never returns one, but the public ComputeRegionsForScreen accepts
                    // any value.
                    throw new System.NotImplementedException("Pattern not implemented");
            }
        }

        private static double ComputeHorizontalDegreesWeight(ref ScreenInformation screen)
        {
            // For example, a screen with a physical width of 692 gives a weight of 692 / 346 = 2.
            return screen.PhysicalDimensions.Width / ScreenDimension15.X;
        }

        private static IScreenRegion CreateCenterRegion(ref ScreenInformation screen, bool isPrimary, Vector2 ratio)
        {
            return  new ScreenRegion(screen.DeviceName, screen.WorkArea, ComputeDiuArea(ref screen), isPrimary, RegionPosition.Center, ratio, screen.WindowsScaling, ComputeHorizontalDegreesWeight(ref screen));
        }

        private static IScreenRegion[] CreateHorizontalRegions(ref ScreenInformation screen, bool isPrimary, Vector2 ratio, int numberOfRegions)
        {
            // Slices have equal widths and are laid left to right from the work area's X; for X 0,
            // width 1920 and two slices, they start at 0 and 960, each 960 wide and full height.
            var regionWidth = screen.WorkArea.Width / numberOfRegions;
            var scaledArea = ComputeDiuArea(ref screen);
            // The converted area is split separately with the same count, so slice i lines up in
            // both coordinate spaces.
            var diuRegionWidth = scaledArea.Width / numberOfRegions;

            var regions = new IScreenRegion[numberOfRegions];
            for (int i = 0; i < numberOfRegions; ++i)
            {
                // Slice IDs append the index to the device name, such as name_0 and name_1, which
                // keeps them distinct from a center region's plain device name.
                regions[i] = new ScreenRegion($"{screen.DeviceName}_{i}"
                        , new Rectangle(screen.WorkArea.X + regionWidth *i, screen.WorkArea.Y, regionWidth , screen.WorkArea.Height)
                        , new Rectangle(scaledArea.X + diuRegionWidth *i, scaledArea.Y, diuRegionWidth, scaledArea.Height) ,isPrimary, GetRegionPosition(i, numberOfRegions), ratio, screen.WindowsScaling, ComputeHorizontalDegreesWeight(ref screen));
            }
            return regions;
        }

        private static Vector2 CalcRatio(Size size, Size referenceSize)
        {
            var ratioX = size.Width / referenceSize.Width;
            var ratioY = size.Height / referenceSize.Height;
            return new Vector2(ratioX, ratioY);
        }

        private static RegionPosition GetRegionPosition(int position, int count)
        {
            // Index 0 is always Left and index 2 is always Right; with two slices index 1 is
            // Right, with three it is Mid, and any index from 3 up is Mid.
            if (position == 0)
            {
                return RegionPosition.Left;
            }
            if (position == 2)
            {
                return RegionPosition.Right;
            }
            if (count == 2)
            {
                return RegionPosition.Right;
            }
            return RegionPosition.Mid;
        }

        /// <summary>
        /// Each component, including width and height, goes through the screen's own conversion for
        /// its axis.
        /// </summary>
        private static Rectangle ComputeDiuArea(ref ScreenInformation screen)
        {
            return new Rectangle(
                   screen.XPixelToDiu(screen.WorkArea.X),
                   screen.YPixelToDiu(screen.WorkArea.Y),
                   screen.XPixelToDiu(screen.WorkArea.Width),
                   screen.YPixelToDiu(screen.WorkArea.Height)
               );
        }
    }
}
