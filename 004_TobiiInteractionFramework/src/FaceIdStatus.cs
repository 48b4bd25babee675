/*
 * Face ID states numbered 1 to 3; the default 0 is none of them.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum FaceIdStatus
	{
		Recognized = 1,
		NotRecognized = 2,
		Unknown = 3
	}
}
