/*
 * Records the bundle version at startup, using the text "unknown" when the provider returns null.
 */
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class BundleInfoStatisticsModule : StatisticsModuleBase
    {
        public override void OnStartup()
        {
            var bundleVersion = BundleInfoProvider.GetBundleVersion() ?? "unknown";
            Record(StatisticsKeys.BundleVersion, bundleVersion);
        }
    }
}
