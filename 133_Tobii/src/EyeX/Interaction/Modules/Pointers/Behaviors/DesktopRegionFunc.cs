/*
 * Delegate type that computes desktop regions from companion settings, all screens and the tracked
 * screen.
 */
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public delegate DesktopRegions DesktopRegionFunc(CompanionSettings companionSettings,
		System.Collections.Generic.IEnumerable<ScreenInformation> screens,
		ScreenInformation trackedScreen);
}
