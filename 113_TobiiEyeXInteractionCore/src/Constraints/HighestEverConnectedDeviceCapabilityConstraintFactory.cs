/*
 * Creates one HighestEverConnectedDeviceCapabilityConstraint per attribute, all reading the
 * capability provider passed to the factory. Each constraint evaluates itself on construction and
 * then follows the provider's highest-ever change event.
 */
using Tobii.EyeX.Interaction.Core.Capabilities;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class HighestEverConnectedDeviceCapabilityConstraintFactory : IConstraintFactory<HighestEverConnectedDeviceCapabilityConstraintAttribute>
	{
		private readonly IDeviceCapabilityProvider _deviceCapabilityProvider;

		public HighestEverConnectedDeviceCapabilityConstraintFactory(IDeviceCapabilityProvider deviceCapabilityProvider)
		{
			_deviceCapabilityProvider = deviceCapabilityProvider;
		}

		public IConstraint CreateConstraint(HighestEverConnectedDeviceCapabilityConstraintAttribute constraintAttribute)
		{
			return new HighestEverConnectedDeviceCapabilityConstraint(constraintAttribute, _deviceCapabilityProvider);
		}
	}
}
