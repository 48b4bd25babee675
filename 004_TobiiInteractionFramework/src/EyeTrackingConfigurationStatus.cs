/*
 * Configuration status values run from 1 to 5; the default value 0 matches none of them.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum EyeTrackingConfigurationStatus
	{
		Valid = 1,
		InvalidMonitorConfiguration = 2,
		InvalidCalibration = 3,
		UnknownError = 4,
		TrackedMonitorNotAvailableForBuiltInTracker = 5
	}
}
