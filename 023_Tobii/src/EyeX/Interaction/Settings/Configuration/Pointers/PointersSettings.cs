/*
 * Exposes the pointer module's settings as typed properties over string values held in the shared
 * settings root. It also builds the nested mouse warp, look-to-move and attention sections on that
 * same root. Numbers are parsed and written with the invariant culture, so a stored "8.0" reads as
 * 8 in any locale. Many properties have no setter here.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration.AttentionNavigation;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
	/// <summary>
	/// Once the availability controller builds these attributes into constraints, their levels are
	/// ORed together, so a flag set by any one of them appears in the module's level.
	/// </summary>
	[TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence)]
	[TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
	[DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
	[LicenseConstraint(LicenseGuid = "18ec8053-cc7d-4761-a3a3-f4af518d396a", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
	[DisplayRotationConstraint(TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
	[TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
	[BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
	public class PointersSettings : SettingsBase, IModuleSettings, ISettingsPart
	{
		/// <summary>
		/// The Setting argument is text in the same format the getter parses, such as "700" for an
		/// int or "0.8" for a double.
		/// </summary>
		[Setting("700")]
		public int WheelTimeoutThreshold
		{
			get
			{
				// int.Parse throws on null, empty or non-integer text, and on values outside the
				// Int32 range.
				return int.Parse(GetPropertyValue("WheelTimeoutThreshold"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("False")]
		public bool AccelerationEnabled
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("AccelerationEnabled"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "AccelerationEnabled");
			}
		}

		[Setting("8.0")]
		public double WarpActivationDistanceMillimeters
		{
			get
			{
				return double.Parse(GetPropertyValue("WarpActivationDistanceMillimeters"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("0.0")]
		public double MonitorWarpActivationDistanceMillimeters
		{
			get
			{
				return double.Parse(GetPropertyValue("MonitorWarpActivationDistanceMillimeters"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("True")]
		public bool HideCursorWhenLookingAway
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("HideCursorWhenLookingAway"));
			}
			set
			{
				SetPropertyValue(value.ToString(), "HideCursorWhenLookingAway");
			}
		}

		[Setting("10")]
		public int MinScreenEdgeDistance
		{
			get
			{
				return int.Parse(GetPropertyValue("MinScreenEdgeDistance"), CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The stored "40" has no decimal point but still parses as the double 40.
		/// </summary>
		[Setting("40")]
		public double AccelerationProximityRadius
		{
			get
			{
				return double.Parse(GetPropertyValue("AccelerationProximityRadius"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("3")]
		public int CloseProximityDeacceleration
		{
			get
			{
				return int.Parse(GetPropertyValue("CloseProximityDeacceleration"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("4")]
		public int NoProximityAcceleration
		{
			get
			{
				return int.Parse(GetPropertyValue("NoProximityAcceleration"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("True")]
		public bool OnlyAccelerateMouseTowardsGaze
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("OnlyAccelerateMouseTowardsGaze"));
			}
		}

		[Setting("0.8")]
		public double AccelerateTowardsGazeAngle
		{
			get
			{
				return double.Parse(GetPropertyValue("AccelerateTowardsGazeAngle"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("400")]
		public int WarpIsRecentThresholdMilliseconds
		{
			get
			{
				return int.Parse(GetPropertyValue("WarpIsRecentThresholdMilliseconds"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("True")]
		public bool Enabled
		{
			get
			{
				return Convert.ToBoolean(GetPropertyValue("Enabled"));
			}
			// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back.
			set
			{
				SetPropertyValue(value.ToString(), "Enabled");
			}
		}

		[Setting("1.25")]
		public double RightDirectionAngle
		{
			get
			{
				return double.Parse(GetPropertyValue("RightDirectionAngle"), CultureInfo.InvariantCulture);
			}
		}

		[Setting("50")]
		public int SizeOfWarpInactiveZoneInMm
		{
			get
			{
				// Convert.ToInt32 returns 0 for a null string, where the int.Parse getters above
				// throw ArgumentNullException; both throw FormatException on non-numeric text.
				return Convert.ToInt32(GetPropertyValue("SizeOfWarpInactiveZoneInMm"), CultureInfo.InvariantCulture);
			}
			set
			{
				SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SizeOfWarpInactiveZoneInMm");
			}
		}

		[Setting("100")]
		public int PendingObservationTimeInMs
		{
			get
			{
				return Convert.ToInt32(GetPropertyValue("PendingObservationTimeInMs"));
			}
			set
			{
				SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PendingObservationTimeInMs");
			}
		}

		[Setting("45")]
		public int AllowedDirectionalAngle
		{
			get
			{
				return Convert.ToInt32(GetPropertyValue("AllowedDirectionalAngle"), CultureInfo.InvariantCulture);
			}
			set
			{
				// The setter writes with InvariantCulture so the text round-trips through the
				// getter: 45 is stored as "45".
				SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "AllowedDirectionalAngle");
			}
		}

		public SingleMonitorMouseWarpSettings SingleMonitorMouseWarp { get; private set; }

		public MultiMonitorMouseWarpSettings MultiMonitorMouseWarp { get; private set; }

		public WindowsLookToMoveSettings WindowsLookToMove { get; private set; }

		public AttentionModuleSettings AttentionModule { get; private set; }

		public PointersSettings(SettingsRoot settingsRoot) : base(settingsRoot)
		{
			// Each nested section gets the same settingsRoot, so all of them read and write one
			// shared store. They exist as soon as the constructor returns.
			SingleMonitorMouseWarp = new SingleMonitorMouseWarpSettings(settingsRoot);
			MultiMonitorMouseWarp = new MultiMonitorMouseWarpSettings(settingsRoot);
			WindowsLookToMove = new WindowsLookToMoveSettings(settingsRoot);
			AttentionModule = new AttentionModuleSettings(settingsRoot);
		}
	}
}
