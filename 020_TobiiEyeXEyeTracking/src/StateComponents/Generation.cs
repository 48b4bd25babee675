/*
 * Lowercase tokens that tracker state components compare against a tracker's reported generation
 * or model string, after lowercasing it, to decide which component claims the tracker.
 */
namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public static class Generation
    {
        public static readonly string Is3 = "is3";
        public static readonly string Is20 = "g5";
        public static readonly string Is4 = "is4";
        public static readonly string Is5 = "is5";
        public static readonly string EyeXLite = "eyexlite";
        public static readonly string EtSimulator = "etsimulator";
        public static readonly string Vr = "vr";
        public static readonly string PrSimulator = "prsim_generic";
    }
}
