using Tobii.EyeX.Interaction.Modules.LedControl.Device;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    /// <summary>
    /// Definition of known products/configurations. 
    /// </summary>
    public static class Products
    {
        /// <summary>
        /// Definition of Cyberel US Keyboard, part number: KPK51, KPK54, KPK55.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkUsSmallKey = new DeviceIdentifier(0xD62, 0xD90C);

        /// <summary>
        /// Definition of Cyberel US Keyboard, part number: KPK50, KPK53, KPK60.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkUsLargeKey = new DeviceIdentifier(0xD62, 0xE90C);

        /// <summary>
        /// Definition of Cyberel International Keyboard, part number: KPK51, KPK54, KPK55.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkIntlSmallKeyPid = new DeviceIdentifier(0xD62, 0xD90D);

        /// <summary>
        /// Definition of Cyberel International Keyboard, part number: KPK50, KPK53, KPK60.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkIntlLargeKeyPid = new DeviceIdentifier(0xD62, 0xE90D);

        // No PIDs are actually confirmed for this
        /// <summary>
        /// Definition of Cyberel US Keyboard, part number: KPK51, KPK54, KPK55.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkSmallZonePid = new DeviceIdentifier(0xD62, 0x00);

        /// <summary>
        /// Definition of Cyberel US Keyboard, part number: KPK50, KPK53, KPK60.
        /// </summary>
        public static readonly DeviceIdentifier CyberelCassiniMlkLargeZonePid = new DeviceIdentifier(0xD62, 0x00);

        /// <summary>
        /// Definition for all legacy device purchased via the GAT_Tobii_Aware_1 plugin.
        /// </summary>
        public static readonly DeviceIdentifier CyberelTobiiAwareLegacyZone = new DeviceIdentifier(0xD62, 0x58c2);

        /// <summary>
        /// Definition for legacy device based on Cyberel C17M14 (OC254 / OC256) purchased via X-Series plugin.
        /// </summary>
        public static readonly DeviceIdentifier CyberelTobiiC17LegacyZonePid = new DeviceIdentifier(0xD62, 0x10A);

        /// <summary>
        /// Definition for the Logitech G810 keyboard
        /// </summary>
        public static readonly DeviceIdentifier LogitechKeyboardG810 = new DeviceIdentifier(0x46D, 0xC337);

        /// <summary>
        /// Definition for the Logitech G910 keyboard
        /// </summary>
        public static readonly DeviceIdentifier LogitechKeyboardG910 = new DeviceIdentifier(0x46D, 0xC335);

        /// <summary>
        /// Definition for a virtual Logitech device used in some scenarios
        /// </summary>
        public static readonly DeviceIdentifier LogitechKeyboardVirtual = new DeviceIdentifier(0x46D, 0xC232);
    }
}
