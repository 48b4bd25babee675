/*
 * Maps the current device capability onto a constraint level. Whenever the capability provider
 * reports a change, the capability flags the attribute requires are compared with the current
 * ones, and the attribute's true or false value becomes the level. Listeners are told only when
 * the level actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Core.Capabilities;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using DeviceCapability = Tobii.EyeX.Interaction.Core.Capabilities.DeviceCapability;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class DeviceCapabilityConstraint : IConstraint
	{
		private readonly DeviceCapabilityConstraintAttribute _constraintAttribute;
		private readonly IDeviceCapabilityProvider _deviceCapabilityProvider;
		private ConstraintLevel _constraintLevel;

		public bool IsPermanent { get; }

		public DeviceCapabilityConstraint(DeviceCapabilityConstraintAttribute constraintAttribute, IDeviceCapabilityProvider deviceCapabilityProvider)
		{
			_constraintAttribute = constraintAttribute;
			_deviceCapabilityProvider = deviceCapabilityProvider;
			_deviceCapabilityProvider.CurrentCapabilityChanged += CurrentCapabilityProviderOnCurrentCapabilityChanged;
			// Sets the starting level. No handler can be attached yet, so nobody receives a change
			// event raised here.
			UpdateConstraintLevel();
		}

		public event EventHandler ConstraintLevelChanged;

		private void CurrentCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs eventArgs)
		{
			UpdateConstraintLevel();
		}

		private void UpdateConstraintLevel()
		{
			var previousLevel = ConstraintLevel;
			// Subset test: an attribute asking for Gaze (2) against a current capability of
			// Gaze|Presence (3) gives 3 & 2 == 2, a match. An attribute of None (0) matches in
			// this mode whatever the device has.
			var constraintMatchesCurrentDevice = ((int) _deviceCapabilityProvider.CurrentDeviceCapability & (int) _constraintAttribute.DeviceCapability) == (int) _constraintAttribute.DeviceCapability;
			if (_constraintAttribute.ExactMatch)
			{
				// ExactMatch replaces the subset test with equality, so the same 3 against 2 no
				// longer matches.
				constraintMatchesCurrentDevice = (int)_deviceCapabilityProvider.CurrentDeviceCapability == (int)_constraintAttribute.DeviceCapability;
			}

			_constraintLevel = constraintMatchesCurrentDevice ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;

			if (ConstraintLevel != previousLevel)
			{
				ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public ConstraintLevel ConstraintLevel
		{
			get { return _constraintLevel; }
			set
			{
				if (value == _constraintLevel)
				{
					return;
				}

				_constraintLevel = value;
				ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
