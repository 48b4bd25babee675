/*
 * Flag values match the Win32 VirtualFree decommit and release free-type constants.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    [Flags]
    internal enum FreeType
    {
        Decommit = 0x4000,
        Release = 0x8000,
    }
}
