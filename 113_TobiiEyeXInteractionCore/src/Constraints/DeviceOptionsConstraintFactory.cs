/*
 * Creates constraints driven by the device options a strategy reports. The factory hands each
 * attribute and the shared strategy to a new DeviceOptionsConstraint. That constraint takes the
 * attribute's true value when all of the attribute's option flags are present and its false value
 * otherwise, and evaluates again whenever the strategy signals a change.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	/// <summary>
	/// Factory for <see cref="DeviceOptionsConstraint"/>
	/// </summary>
	public class DeviceOptionsConstraintFactory : IConstraintFactory<DeviceOptionsConstraintAttribute>
	{
		private readonly IGetDeviceOptionsStrategy _getDeviceOptions;

		public DeviceOptionsConstraintFactory(IGetDeviceOptionsStrategy getDeviceOptions)
		{
			_getDeviceOptions = getDeviceOptions;
		}

		public IConstraint CreateConstraint(DeviceOptionsConstraintAttribute constraintAttribute)
		{
			return new DeviceOptionsConstraint(constraintAttribute, _getDeviceOptions);
		}
	}

	/// <summary>
	/// This constraint is based on changes in the user's configured device options.
	/// </summary>
	public class DeviceOptionsConstraint : IConstraint
	{
		private readonly DeviceOptionsConstraintAttribute _constraintAttribute;
		private readonly IGetDeviceOptionsStrategy _deviceOptions;
		/// <summary>
		/// The first evaluation in the constructor compares against this starting value, so if it
		/// lands on AllData no change event is raised.
		/// </summary>
		private ConstraintLevel _constraintLevel = ConstraintLevel.AllData;

		public DeviceOptionsConstraint(DeviceOptionsConstraintAttribute constraintAttribute, IGetDeviceOptionsStrategy deviceOptions)
		{
			_constraintAttribute = constraintAttribute;
			_deviceOptions = deviceOptions;
			// The level is evaluated once before subscribing, so it is correct from the start; no
			// handler can be attached at this point.
			OnDeviceOptionsChanged(this, null);
			_deviceOptions.DeviceOptionsChanged += OnDeviceOptionsChanged;
		}

		public bool IsPermanent { get; }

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

		public event EventHandler ConstraintLevelChanged;

		private void OnDeviceOptionsChanged(object sender, EventArgs e)
		{
			var deviceOptions = _deviceOptions.GetDeviceOptions();
			// HasFlag requires every flag of the attribute to be set in the current options, so an
			// attribute with no flags (zero) always yields the true value.
			var newConstraintLevel = deviceOptions.HasFlag(_constraintAttribute.DeviceOptions)
									? _constraintAttribute.TrueValue
									: _constraintAttribute.FalseValue;
			if (newConstraintLevel != ConstraintLevel)
			{
				ConstraintLevel = newConstraintLevel;
			}
		}
	}
}
