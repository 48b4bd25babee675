// Stands in for the host app's setting-to-region activation mapping (the host is not in the tree).
using Briteza.EyeTracking.RegionInteraction.Models.Activation;
using Setting = Briteza.Phoenix.Settings.Models.ActivationMethod;

namespace Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Utils.Extensions
{
    public static class ActivationMethodExtensions
    {
        public static ActivationMethod AsRegionInteractionActivationMethod(this Setting setting)
            => setting == Setting.Immediately ? ActivationMethod.Immediately : ActivationMethod.Dwell;
    }
}
