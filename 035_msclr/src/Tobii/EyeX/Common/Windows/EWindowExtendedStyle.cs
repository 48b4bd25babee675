using System;

namespace Tobii.EyeX.Common.Windows
{
    /// <summary>
    /// The extended window styles (WS_EX_*) the window cache tells windows apart by.
    /// </summary>
    [Flags]
    public enum EWindowExtendedStyle : uint
    {
        WS_EX_TOPMOST = 0x00000008,
        WS_EX_TRANSPARENT = 0x00000020,
        WS_EX_LAYERED = 0x00080000
    }
}
