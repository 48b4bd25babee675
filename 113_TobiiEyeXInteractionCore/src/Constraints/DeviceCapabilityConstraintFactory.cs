/*
 * Builds one DeviceCapabilityConstraint per attribute, all sharing the capability provider given
 * at construction. Each new constraint subscribes to that provider's change event, so the provider
 * holds a reference to it.
 */
using Tobii.EyeX.Interaction.Core.Capabilities;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class DeviceCapabilityConstraintFactory : IConstraintFactory<DeviceCapabilityConstraintAttribute>
	{
		private readonly IDeviceCapabilityProvider _deviceCapabilityProvider;

		public DeviceCapabilityConstraintFactory(IDeviceCapabilityProvider deviceCapabilityProvider)
		{
			_deviceCapabilityProvider = deviceCapabilityProvider;
		}

		public IConstraint CreateConstraint(DeviceCapabilityConstraintAttribute constraintAttribute)
		{
			return new DeviceCapabilityConstraint(constraintAttribute, _deviceCapabilityProvider);
		}
	}
}
