/*
 * Fixation event kinds numbered 1 to 3; the default 0 matches none.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum FixationDataEventType
	{
		Begin = 1,
		End = 2,
		Data = 3
	}
}
