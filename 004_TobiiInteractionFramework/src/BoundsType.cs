/*
 * Bounds kinds numbered 1 and 2; the default 0 matches neither member.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum BoundsType
	{
		None = 1,
		Rectangular = 2
	}
}
