/*
 * Turns the eye-tracking device status into a constraint level and a list of justifications. Each
 * change of device status or enabled state runs the evaluation again. It maps the raw status onto
 * Configured or NotConfigured, compares that with the status the attribute requires, and records
 * why tracking is held back. Nothing is evaluated until both provider values are known, so until
 * then the level stays at its default.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Device;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
	public class DeviceStatusConstraint : IJustifyingEnumerableConstraint<DeviceStatusConstraint.JustificationEnum>
	{
		public enum JustificationEnum
		{
			Paused,
			EyeTrackingDisabled,
			NotConfigured
		}

		private readonly DeviceStatusConstraintAttribute _constraintAttribute;
		private readonly IDeviceStatusProvider _deviceStatusProvider;
		/// <summary>
		/// This list is rebuilt from scratch on each evaluation and exposed as-is through
		/// Justifications, so readers see the same list instance change between updates.
		/// </summary>
		private readonly List<JustificationEnum> _justifications = new List<JustificationEnum>();

		public DeviceStatusConstraint(DeviceStatusConstraintAttribute constraintAttribute, IDeviceStatusProvider deviceStatusProvider)
		{
			_constraintAttribute = constraintAttribute;
			_deviceStatusProvider = deviceStatusProvider;
			_deviceStatusProvider.EyeTrackingDeviceStatusChanged += DeviceStatusProviderOnEyeTrackingDeviceStatusChanged;
			_deviceStatusProvider.EyeTrackingEnabledStateChanged += DeviceStatusProviderOnEyeTrackingEnabledStateChanged;
			UpdateConstraintLevel();
		}

		public ConstraintLevel ConstraintLevel { get; private set; }

		public bool IsPermanent
		{
			get { return false; }
		}

		public event EventHandler ConstraintLevelChanged;

		private void DeviceStatusProviderOnEyeTrackingEnabledStateChanged(object sender, EventArgs eventArgs)
		{
			UpdateConstraintLevel();
		}

		private void DeviceStatusProviderOnEyeTrackingDeviceStatusChanged(object sender, EventArgs eventArgs)
		{
			UpdateConstraintLevel();
		}

		private void UpdateConstraintLevel()
		{
			var eyeTrackingEnabledState = _deviceStatusProvider.EyeTrackingEnabledState;
			var eyeTrackingDeviceStatus = _deviceStatusProvider.EyeTrackingDeviceStatus;
			// If either value is still unknown, the previous level and justifications stay
			// untouched and no event is raised.
			if (eyeTrackingEnabledState == null || eyeTrackingDeviceStatus == null)
			{
				return;
			}

			var newConstraintLevel = GetNewConstraintLevel(eyeTrackingDeviceStatus.Value);
			if (newConstraintLevel != ConstraintLevel)
			{
				ConstraintLevel = newConstraintLevel;
				ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
			}

			// Raised after every completed evaluation, even when the level is unchanged, because
			// the list has been rebuilt.
			JustificationChanged?.Invoke(this, EventArgs.Empty);
		}

		public IEnumerable<JustificationEnum> Justifications
		{
			get { return _justifications; }
		}

		private ConstraintLevel GetNewConstraintLevel(EyeTrackingDeviceStatus deviceStatus)
		{
			_justifications.Clear();
			var newConstraintLevel = _constraintAttribute.TrueValue;

			// No required status means no restriction: the true value is returned with an empty
			// justification list.
			if (_constraintAttribute.RequiredDeviceStatus == DeviceStatus.None)
			{
				return newConstraintLevel;
			}

			DeviceStatus currentDeviceStatus;

			switch (deviceStatus)
			{
				// These three statuses count as Configured for the comparison, yet their
				// justification is NotConfigured.
				case EyeTrackingDeviceStatus.ApplicationNotAuthorized:
				case EyeTrackingDeviceStatus.TrackerDisconnected:
				case EyeTrackingDeviceStatus.UserNotPresent:
					currentDeviceStatus = DeviceStatus.Configured;
					_justifications.Add(JustificationEnum.NotConfigured);
					break;

				// These statuses also count as Configured, justified as Paused.
				case EyeTrackingDeviceStatus.Tracking:
				case EyeTrackingDeviceStatus.TrackerTimedOut:
				case EyeTrackingDeviceStatus.NotAvailable:
				case EyeTrackingDeviceStatus.TrackerStopped:
				case EyeTrackingDeviceStatus.InitializationFailed:
				case EyeTrackingDeviceStatus.DiscoveringDevice:
					currentDeviceStatus = DeviceStatus.Configured;
					_justifications.Add(JustificationEnum.Paused);
					break;

				case EyeTrackingDeviceStatus.TrackerNotConfigured:
					currentDeviceStatus = DeviceStatus.NotConfigured;
					break;

				default:
					// Any status not listed here throws, so a new status value has to be placed in
					// one of the groups above.
					throw new ArgumentOutOfRangeException();
			}

			// The disabled state only adds a justification; it never changes the level.
			if (_deviceStatusProvider.EyeTrackingEnabledState.HasValue &&
				!_deviceStatusProvider.EyeTrackingEnabledState.Value)
			{
				_justifications.Add(JustificationEnum.EyeTrackingDisabled);
			}

			// Example: a required Configured with status TrackerNotConfigured maps to
			// NotConfigured, which differs, so the false value is chosen.
			if (currentDeviceStatus != _constraintAttribute.RequiredDeviceStatus)
			{
				newConstraintLevel = _constraintAttribute.FalseValue;
			}

			return newConstraintLevel;
		}


		public event EventHandler JustificationChanged;
	}
}
