/*
 * Attribute that holds a required tracking device capability plus an exact-match flag; settings
 * classes are marked with it.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    public sealed class TrackingDeviceCapabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        public Boolean ExactMatch { get; set; }
    }
}
