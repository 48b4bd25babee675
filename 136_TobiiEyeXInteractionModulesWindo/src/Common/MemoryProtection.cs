/*
 * Page protection flags: one base value such as ReadWrite (0x04) can be OR-ed with a modifier, so
 * ReadWrite | GuardModifierflag gives 0x104.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    [Flags]
    internal enum MemoryProtection
    {
        Execute = 0x10,
        ExecuteRead = 0x20,
        ExecuteReadWrite = 0x40,
        ExecuteWriteCopy = 0x80,
        NoAccess = 0x01,
        ReadOnly = 0x02,
        ReadWrite = 0x04,
        WriteCopy = 0x08,
        GuardModifierflag = 0x100,
        NoCacheModifierflag = 0x200,
        WriteCombineModifierflag = 0x400
    }
}
