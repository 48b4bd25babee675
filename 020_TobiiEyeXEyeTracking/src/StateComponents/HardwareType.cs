/*
 * Hardware type strings that tracker components publish on the hardwareType path. More than one
 * component can publish the same value, such as Simulator.
 */
namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public static class HardwareType
    {
        public static readonly string GenericIpBased = "genericIp";
        public static readonly string G5 = "g5";
        public static readonly string H5 = "h5";
        public static readonly string G6 = "g6";
        public static readonly string G7 = "g7";
        public static readonly string EyeXLite = "eyexlite";
        public static readonly string Simulator = "simulator";
    }
}
