/*
 * Bit flags for the allocation type of Windows virtual-memory calls; members combine with OR, so
 * Commit | Reserve gives 0x3000.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    [Flags]
    internal enum AllocationType
    {
        Commit = 0x1000,
        Reserve = 0x2000,
        Decommit = 0x4000,
        Release = 0x8000,
        Reset = 0x80000,
        Physical = 0x400000,
        TopDown = 0x100000,
        WriteWatch = 0x200000,
        LargePages = 0x20000000
    }
}
