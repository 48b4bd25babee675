/*
 * Bit flags for device features that combine by bitwise OR; None is zero.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    [Flags]
    public enum DeviceOptions
    {
        None = 0,
        SupportsPowerSave = 1,
        SupportsWakeOnGaze = 2
    }
}
