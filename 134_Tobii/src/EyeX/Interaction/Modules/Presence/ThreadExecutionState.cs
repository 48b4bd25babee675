/*
 * Flag values matching the Win32 SetThreadExecutionState constants; they combine with bitwise OR.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using System;

	[Flags]
	public enum ThreadExecutionState : uint
	{
		ES_AWAYMODE_REQUIRED = 0x00000040,
		ES_CONTINUOUS = 0x80000000,
		ES_DISPLAY_REQUIRED = 0x00000002,
		ES_SYSTEM_REQUIRED = 0x00000001
	}
}
