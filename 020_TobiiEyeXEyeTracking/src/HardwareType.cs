/*
 * Defines string identifiers for tracker hardware types, which components return as their
 * hardwareType state value.
 */
namespace Tobii.EyeX.EyeTracking
{
    public static class HardwareType
    {
        public static string GenericIpBased = "genericIp";
        public static string G5 = "g5";
        public static string H5 = "h5";
        public static string G6 = "g6";
        public static string EyeXLite = "eyexlite";
        public static string Simulator = "simulator";
    }
}
