/*
 * Names kinds of failed action with values 1 to 7; none of them is zero.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum FailedActionType
	{
		ActivationNoHit = 1,
		PanNoHit = 2,
		ZoomNoHit = 3,
		ActivationDuringNoTracking = 4,
		PanDuringNoTracking = 5,
		ZoomDuringNoTracking = 6,
		ActivationSmallItems = 7
	}
}
