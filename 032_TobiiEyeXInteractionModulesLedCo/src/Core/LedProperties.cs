using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// What an LED is and where it sits: the direction it shines, its category and a rough position.
    /// Any (no bit) in a query selects every LED.
    /// </summary>
    [Flags]
    public enum LedProperty
    {
        None = 0,
        Any = 0,
        DirectionUp = 1 << 0,
        DirectionFront = 1 << 1,
        DirectionBack = 1 << 2,
        DirectionLeft = 1 << 3,
        DirectionRight = 1 << 4,
        CategoryKey = 1 << 5,
        CategoryKeyGroup = 1 << 6,
        CategorySpecial = 1 << 7,
        CategoryAmbient = 1 << 8,
        HorizontalPositionLeft = 1 << 9,
        HorizontalPositionCenter = 1 << 10,
        HorizontalPositionRight = 1 << 11,
        VerticalPositionLow = 1 << 12,
        VerticalPositionCenter = 1 << 13,
        VerticalPositionHigh = 1 << 14
    }

    /// <summary>
    /// A device's physical mapping (bits 1-2) and its one device type (bits 3-10 and 12, the masks
    /// LedDevice checks). Any (no bit) in a query selects every device.
    /// </summary>
    [Flags]
    public enum LedDeviceProperty
    {
        None = 0,
        Any = 0,
        PhysicalMappingExact = 1 << 1,
        DeviceTypeKeyboard = 1 << 3,
        DeviceTypeMouse = 1 << 4,
        DeviceTypeGamepad = 1 << 5,
        DeviceTypeDisplay = 1 << 6,
        DeviceTypeNotebook = 1 << 7,
        DeviceTypeOther = 1 << 12
    }

    public enum QueryComparisonMethod
    {
        /// <summary>
        /// Every bit of the mask is set; an empty mask matches everything.
        /// </summary>
        Match
    }

    internal static class QueryComparisonMethodExtensions
    {
        public static Func<LedProperty, bool> ToPredicate(this QueryComparisonMethod method, LedProperty mask)
        {
            return value => (value & mask) == mask;
        }

        public static Func<LedDeviceProperty, bool> ToPredicate(this QueryComparisonMethod method, LedDeviceProperty mask)
        {
            return value => (value & mask) == mask;
        }
    }
}
