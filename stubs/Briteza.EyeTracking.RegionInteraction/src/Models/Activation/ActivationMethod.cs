// Stands in for the host app's region activation methods (the host is not in the tree).
namespace Briteza.EyeTracking.RegionInteraction.Models.Activation
{
    public enum ActivationMethod
    {
        /// <summary>The user's setting applies.</summary>
        Default,
        Dwell,
        Immediately,
    }
}
