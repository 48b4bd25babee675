using System;

namespace Briteza.Common.PInvokes.Kernel32Types
{
    /// <summary>
    /// Access rights asked for when opening a process.
    /// </summary>
    [Flags]
    public enum ProcessAccessFlags : uint
    {
        QueryLimitedInformation = 0x00001000
    }
}
