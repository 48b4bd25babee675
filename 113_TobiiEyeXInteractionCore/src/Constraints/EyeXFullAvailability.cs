/*
 * Marks which tracking-device capability each availability class needs: the attributes on each
 * class map a device check to a ConstraintLevel. The availability controller reads them by the
 * class's type. ShowFullEyeXFeatureSet turns the combined level for the full class into a yes/no
 * answer.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
	using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
	using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

	/// <summary>
	/// A device without Full capability only disables the features here; never having connected one
	/// also makes them NotConfigurable.
	/// </summary>
	[TrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Full, TrueValue = ConstraintLevel.None, FalseValue = ConstraintLevel.Disabled)]
	[HighestEverConnectedTrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Full, TrueValue = ConstraintLevel.None, FalseValue = ConstraintLevel.NotConfigurable)]
	public class EyeXFullAvailability
	{
		public static bool ShowFullEyeXFeatureSet(Core.Settings.AvailabilityControl.IAvailabilityController availabilityController)
		{	
			var level = availabilityController.GetConstraintLevel(typeof(EyeXFullAvailability));
			if (!level.HasValue)
			{
				// Never full available
				return false;
			}
			else
			{
				// Returns false only when every NotConfigurable bit is set in the level. Any other
				// flag combination shows the full set.
				return (level.Value & ConstraintLevel.NotConfigurable) != ConstraintLevel.NotConfigurable;
			}
		}
	}

	/// <summary>
	/// ExactMatch requires the highest device ever connected to be exactly Lite; otherwise the
	/// level is NotConfigurable.
	/// </summary>
	[HighestEverConnectedTrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Lite, ExactMatch = true, TrueValue = ConstraintLevel.None, FalseValue = ConstraintLevel.NotConfigurable)]
	public class EyeXLiteAvailability
	{
	}
}
