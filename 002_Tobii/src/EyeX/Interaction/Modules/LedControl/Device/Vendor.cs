/*
 * Holds numeric vendor identifier constants as ushort values, one per named vendor.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    internal static class Vendor
    {
        public const ushort CyberelVid = 3426;
        public const ushort LogitechVid = 1133;
        public const ushort TobiiVid = 8452;
    }
}
