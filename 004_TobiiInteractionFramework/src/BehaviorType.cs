/*
 * Names behavior kinds. The public ones run from 1 to 8, and 9 is unused. Members prefixed
 * Internal_ form a separate block from 10000000 to 10000005, so public members can be added below
 * it without a clash.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum BehaviorType
	{
		GazePointData = 1,
		EyePositionData = 2,
		GazeAware = 3,
		Activatable = 4,
		Pannable = 5,
		FixationData = 6,
		VirtualWindow = 7,
		HeadPoseData = 8,
		Internal_RawGazeData = 10000000,
		Internal_Zoomable = 10000001,
		Internal_GazeDataDiagnostics = 10000002,
		Internal_LowFreqHeadPositionData = 10000003,
		Internal_LowFreqHeadRotationData = 10000004,
		Internal_MultipleFacesData = 10000005
	}
}
