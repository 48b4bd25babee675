/*
 * Records the bundle version once at startup, reporting "unknown" when the provider returns null.
 */
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Statistics;

public class BundleInfoStatisticsModule : StatisticsModuleBase
{
    public override void OnStartup()
    {
        var bundleVersion = BundleInfoProvider.GetBundleVersion() ?? "unknown";
        
        Record("bundle.version", bundleVersion);
    }
}
