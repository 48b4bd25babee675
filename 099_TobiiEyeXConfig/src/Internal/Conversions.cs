/*
 * Translates between the native TetConfig enums and the public configuration enums: status codes
 * one way, tracked eye and mounting type in both directions. Each is a plain switch, so adding a
 * member to either side needs a matching case here, or the value falls to the default branch.
 */
namespace Tobii.EyeX.Config.Internal
{
	internal static class Conversions
	{
		/// <summary>
		/// Only five native codes have a counterpart; GeneralError, ValueNotSet and
		/// ErroneousInputArguments, like any unlisted value, become UnspecifiedError.
		/// </summary>
		public static ConfigurationStatus TetConfigStatusToConfigurationStatus( DataTypes.TetConfigStatus status )
		{
			switch( status )
			{
				case DataTypes.TetConfigStatus.Success:
					return ConfigurationStatus.ConfigurationValid;
				// The native eye-tracker code maps to the public monitor-configuration status.
				case DataTypes.TetConfigStatus.IncompleteEyeTrackerConfiguration:
					return ConfigurationStatus.IncompleteMonitorConfiguration;
				case DataTypes.TetConfigStatus.IncompleteUserProfile:
					return ConfigurationStatus.IncompleteUserProfile;
				case DataTypes.TetConfigStatus.InvalidMonitorMapping:
					return ConfigurationStatus.InvalidMonitorConfiguration;
				case DataTypes.TetConfigStatus.NoCalibration:
					return ConfigurationStatus.NoCalibration;
				default:
					return ConfigurationStatus.UnspecifiedError;
			}
		}

		public static TrackedEyes TetConfigTrackedEyeToTrackedEye( DataTypes.TetConfigTrackedEye trackedEye )
		{
			switch( trackedEye )
			{
				case DataTypes.TetConfigTrackedEye.Both:
					return TrackedEyes.TrackBothEyes;
				case DataTypes.TetConfigTrackedEye.Left:
					return TrackedEyes.TrackOnlyLeftEye;
				case DataTypes.TetConfigTrackedEye.Right:
					return TrackedEyes.TrackOnlyRightEye;
				// Any value outside the three listed eyes is reported as right eye only.
				default:
					return TrackedEyes.TrackOnlyRightEye;
			}
		}

		public static DataTypes.TetConfigTrackedEye TrackedEyeToTetConfigTrackedEye( TrackedEyes trackedEye )
		{
			switch( trackedEye )
			{
				case TrackedEyes.TrackBothEyes:
					return DataTypes.TetConfigTrackedEye.Both;
				case TrackedEyes.TrackOnlyLeftEye:
					return DataTypes.TetConfigTrackedEye.Left;
				case TrackedEyes.TrackOnlyRightEye:
					return DataTypes.TetConfigTrackedEye.Right;
				// An unlisted TrackedEyes value is sent to native code as Right.
				default:
					return DataTypes.TetConfigTrackedEye.Right;
			}
		}

		/// <summary>
		/// Extension method, so a native mounting converts with mounting.ToEyeTrackerMounting();
		/// laptop monitor and base mountings map to InternalDisplay and InternalBase.
		/// </summary>
		public static EyeTrackerIntegrationType ToEyeTrackerMounting( this DataTypes.TetConfigEyeTrackerMounting eyeTrackerMounting )
		{
			switch( eyeTrackerMounting )
			{
				case DataTypes.TetConfigEyeTrackerMounting.Peripheral:
					return EyeTrackerIntegrationType.Peripheral;
				case DataTypes.TetConfigEyeTrackerMounting.LaptopMonitorMounted:
					return EyeTrackerIntegrationType.InternalDisplay;
				case DataTypes.TetConfigEyeTrackerMounting.LaptopBaseMounted:
					return EyeTrackerIntegrationType.InternalBase;
				case DataTypes.TetConfigEyeTrackerMounting.ExternalMonitorMounted:
					return EyeTrackerIntegrationType.ExternalDisplay;
				default:
					return EyeTrackerIntegrationType.Unknown;
			}
		}

		/// <summary>
		/// Reverse of ToEyeTrackerMounting; Unknown and any unlisted value go back as native
		/// Unknown (0), so a round trip keeps all five mounting values.
		/// </summary>
		public static DataTypes.TetConfigEyeTrackerMounting ToTetConfigEyeTrackerMounting(
			this EyeTrackerIntegrationType eyeTrackerIntegrationType )
		{
			switch( eyeTrackerIntegrationType )
			{
				case EyeTrackerIntegrationType.Peripheral:
					return DataTypes.TetConfigEyeTrackerMounting.Peripheral;
				case EyeTrackerIntegrationType.InternalDisplay:
					return DataTypes.TetConfigEyeTrackerMounting.LaptopMonitorMounted;
				case EyeTrackerIntegrationType.InternalBase:
					return DataTypes.TetConfigEyeTrackerMounting.LaptopBaseMounted;
				case EyeTrackerIntegrationType.ExternalDisplay:
					return DataTypes.TetConfigEyeTrackerMounting.ExternalMonitorMounted;
				default:
					return DataTypes.TetConfigEyeTrackerMounting.Unknown;
			}
		}
	}
}
