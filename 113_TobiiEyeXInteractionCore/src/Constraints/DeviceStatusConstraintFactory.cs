/*
 * Creates a DeviceStatusConstraint for each attribute around the single shared status provider.
 * Each constraint subscribes to both provider events when it is built and evaluates itself at
 * once.
 */
using Tobii.EyeX.Interaction.Core.Device;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class DeviceStatusConstraintFactory : IConstraintFactory<DeviceStatusConstraintAttribute>
	{
		private readonly IDeviceStatusProvider _deviceStatusProvider;

		public DeviceStatusConstraintFactory(IDeviceStatusProvider deviceStatusProvider)
		{
			_deviceStatusProvider = deviceStatusProvider;
		}

		public IConstraint CreateConstraint(DeviceStatusConstraintAttribute constraintAttribute)
		{
			return new DeviceStatusConstraint(constraintAttribute, _deviceStatusProvider);
		}
	}
}
