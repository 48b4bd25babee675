using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    /// <summary>
    /// This class constraints availability depending on specified device options.
    /// </summary>
    public class TrackingDeviceOptionsConstraintAttribute : ConstraintAttribute
    {
        /// <summary>
        /// This is a flags value, so several options can be required together.
        /// </summary>
        public DeviceOptions DeviceOptions { get; set; }

        public TrackingDeviceOptionsConstraintAttribute()
        {
        }
    }
}
