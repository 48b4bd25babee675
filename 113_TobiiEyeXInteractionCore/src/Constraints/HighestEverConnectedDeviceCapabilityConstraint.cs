/*
 * Derives a constraint level from the highest capability ever connected rather than the current
 * one. It evaluates again whenever the provider reports that this value changed. Matching uses a
 * subset test by default and equality when the attribute asks for an exact match.
 */
using System;
using Tobii.EyeX.Interaction.Core.Capabilities;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using DeviceCapability = Tobii.EyeX.Interaction.Core.Capabilities.DeviceCapability;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class HighestEverConnectedDeviceCapabilityConstraint : IConstraint
	{
		private readonly HighestEverConnectedDeviceCapabilityConstraintAttribute _constraintAttribute;
		private readonly IDeviceCapabilityProvider _deviceCapabilityProvider;

		public HighestEverConnectedDeviceCapabilityConstraint(
			HighestEverConnectedDeviceCapabilityConstraintAttribute constraintAttribute,
			IDeviceCapabilityProvider deviceCapabilityProvider)
		{
			_constraintAttribute = constraintAttribute;
			_deviceCapabilityProvider = deviceCapabilityProvider;
			_deviceCapabilityProvider.HighestEverCapabilityChanged += HighestEverCapabilityProviderOnCurrentCapabilityChanged;
			UpdateConstraintLevel();
		}

		public event EventHandler ConstraintLevelChanged;

		/// <summary>
		/// The public setter raises no event; only UpdateConstraintLevel notifies listeners, after
		/// comparing with the previous level.
		/// </summary>
		public ConstraintLevel ConstraintLevel { get; set; }

		public bool IsPermanent
		{
			get { return false; }
		}

		private void UpdateConstraintLevel()
		{
			var previousLevel = ConstraintLevel;

			// Example: an attribute of Presence (1) against a highest-ever value of Gaze|Presence
			// (3) gives 3 & 1 == 1, a match. The exact-match branch below rejects it, since 3
			// differs from 1.
			var constraintMatchesCurrentDevice = ((int)_deviceCapabilityProvider.HighestEverConnectedDeviceCapability & (int)_constraintAttribute.DeviceCapability) == (int)_constraintAttribute.DeviceCapability;
			if (_constraintAttribute.ExactMatch)
			{
				constraintMatchesCurrentDevice = (int)_deviceCapabilityProvider.HighestEverConnectedDeviceCapability == (int)_constraintAttribute.DeviceCapability;
			}

			ConstraintLevel = constraintMatchesCurrentDevice ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;

			if (ConstraintLevel != previousLevel)
			{
				ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void HighestEverCapabilityProviderOnCurrentCapabilityChanged(object sender, EventArgs e)
		{
			UpdateConstraintLevel();
		}
	}
}
