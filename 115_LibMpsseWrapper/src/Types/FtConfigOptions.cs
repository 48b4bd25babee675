/*
 * Holds bit fields for channel options. The low two bits select the SPI mode, bits 2 to 4 select
 * the chip-select line, and 0x20 selects active-low.
 */
using System;

namespace LibMpsseWrapper.Types;

[Flags]
public enum FtConfigOptions : int
{
    Mode0 = 0x00,
    Mode1 = 0x01,
    Mode2 = 0x02,
    Mode3 = 0x03,
    CsDbus3 = 0x00,
    CsDbus4 = 0x04,
    CsDbus5 = 0x08,
    /// <summary>
    /// Example: Mode3 | CsDbus4 | CsActivelow = 0x03 | 0x04 | 0x20 = 0x27.
    /// </summary>
    CsDbus6 = 0x0c,
    CsDbus7 = 0x10,
    CsActivelow = 0x20,
}
