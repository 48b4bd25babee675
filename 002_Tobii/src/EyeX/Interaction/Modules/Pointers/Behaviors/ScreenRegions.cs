/*
 * Groups the screen regions of one display device together with its device name, whether it is the
 * tracked screen, and the region pattern; the regions list is stored exactly as passed.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;

public sealed class ScreenRegions {
    public readonly string DeviceName;
    public readonly bool IsTrackedScreen;
    public readonly ScreenRegion.RegionPattern Pattern;
    public readonly IReadOnlyList<IScreenRegion> Regions;
    public ScreenRegions(
        string deviceName,
        bool isTrackedScreen,
        ScreenRegion.RegionPattern pattern,
        IReadOnlyList<IScreenRegion> regions) {
        DeviceName = deviceName;
        IsTrackedScreen = isTrackedScreen;
        Pattern = pattern;
        Regions = regions;
    }
}
