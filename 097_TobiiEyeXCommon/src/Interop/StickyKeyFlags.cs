/*
 * Lists sticky-keys flag bits, each a single bit, so they combine with bitwise OR.
 */
namespace Tobii.EyeX.Common.Interop
{
    using System;

    /// <summary>
    /// The uint base type is needed because SKF_RWINLATCHED uses the top bit, 0x80000000, which a
    /// positive int cannot hold.
    /// </summary>
    [Flags]
    public enum StickyKeyFlags : uint
    {
        SKF_AUDIBLEFEEDBACK = 0x00000040, 

        SKF_AVAILABLE = 0x00000002, 

        SKF_CONFIRMHOTKEY = 0x00000008, 

        SKF_HOTKEYACTIVE = 0x00000004, 

        SKF_HOTKEYSOUND = 0x00000010, 

        SKF_INDICATOR = 0x00000020, 

        SKF_STICKYKEYSON = 0x00000001, 

        SKF_TRISTATE = 0x00000080, 

        SKF_TWOKEYSOFF = 0x00000100, 

        /// <summary>
        /// Latched bits run from 0x01000000 upward and locked bits from 0x00010000 to 0x00800000,
        /// apart from the option bits below 0x200.
        /// </summary>
        SKF_LALTLATCHED = 0x10000000, 

        SKF_LCTLLATCHED = 0x04000000, 

        SKF_LSHIFTLATCHED = 0x01000000, 

        SKF_RALTLATCHED = 0x20000000, 

        SKF_RCTLLATCHED = 0x08000000, 

        SKF_RSHIFTLATCHED = 0x02000000, 

        SKF_LALTLOCKED = 0x00100000, 

        SKF_LCTLLOCKED = 0x00040000, 

        SKF_LSHIFTLOCKED = 0x00010000, 

        SKF_RALTLOCKED = 0x00200000, 

        SKF_RCTLLOCKED = 0x00080000, 

        SKF_RSHIFTLOCKED = 0x00020000, 

        SKF_LWINLATCHED = 0x40000000, 

        SKF_RWINLATCHED = 0x80000000,

        SKF_LWINLOCKED = 0x00400000,

        SKF_RWINLOCKED = 0x00800000, 
    }
}
