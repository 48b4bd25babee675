/*
 * Holds the enums exchanged with the native configuration library; their numeric values cross the
 * boundary as integers, so they must stay in step with the native side.
 */
using System.Diagnostics.CodeAnalysis;

namespace Tobii.EyeX.Config.Internal
{
	[SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "unsigned" )]
	[SuppressMessage( "Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames" )]
	[SuppressMessage( "Microsoft.Naming", "CA1712:EnumsShouldNotHavePrefix", MessageId = "TetConfig" )]
	internal class DataTypes
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue" )]
		public enum TetConfigStatus
		{
			Success = 0,
			GeneralError,
			ValueNotSet,
			ErroneousInputArguments,

			//Monitor mapping related errors
			IncompleteEyeTrackerConfiguration = 10,
			/// <summary>
			/// Values continue from 10, so this is 11, IncompleteUserProfile 12 and NoCalibration
			/// 13; the general errors above are 0 to 3.
			/// </summary>
			InvalidMonitorMapping,
			IncompleteUserProfile,
			NoCalibration,
		}

		public enum TetConfigLogType
		{
			Debug,
			Warning,
			Error
		}

		public enum TetConfigTrackedEye
		{
			Both,
			Left,
			Right
		}

		[SuppressMessage( "Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Not sure of the meaning as of yet" )]
		public enum TetConfigEyeTrackerMounting
		{
			/// <summary>
			/// Values are explicit here, so reordering members does not change what native code
			/// receives.
			/// </summary>
			Unknown = 0,
			Peripheral = 1,
			LaptopMonitorMounted = 2,
			LaptopBaseMounted = 3,
			ExternalMonitorMounted = 4
		}
	}
}
