/*
 * Names action kinds with fixed values from 1 to 9; the default value 0 matches no member.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum ActionType
	{
		Activate = 1,
		ActivationModeOn = 2,
		ActivationModeOff = 3,
		PanningBegin = 4,
		PanningEnd = 5,
		PanningStep = 6,
		ZoomIn = 7,
		ZoomOut = 8,
		PanningToggleHandsFree = 9
	}
}
