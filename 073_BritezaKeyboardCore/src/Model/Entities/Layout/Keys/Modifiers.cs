/*
 * Single-bit modifier flags that combine with OR: Ctrl | Shift is 1 + 8 = 9, and all seven flags
 * together give 127, which fits the byte base type.
 */
using System;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    [Flags]
    public enum Modifiers : byte
    {
        None = 0,
        Ctrl = 1,
        Alt = 1 << 1,
        AltGr = 1 << 2,
        Shift = 1 << 3,
        CapsLock = 1 << 4,
        Fn = 1 << 5,
        Windows = 1 << 6
    }
}
