/*
 * Gaze-aware modes numbered 1 and 2; the default 0 matches neither.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum GazeAwareMode
	{
		Normal = 1,
		Delayed = 2
	}
}
