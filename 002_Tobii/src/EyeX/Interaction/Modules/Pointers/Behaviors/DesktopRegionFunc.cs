/*
 * Delegate that computes desktop regions from all screens and the screen being tracked.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public delegate DesktopRegions DesktopRegionFunc(IEnumerable<ScreenInformation> screens, ScreenInformation trackedScreen);
}
