/*
 * Availability states numbered 1 to 3; the default 0 is none of them.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum Availability
	{
		Available = 1,
		NotAvailable = 2,
		Unknown = 3
	}
}
