/*
 * Holds flags for SPI_Read and SPI_Write. SizeInBytes is zero, so it is the default, and the
 * chip-select flags are OR'd onto it.
 */
using System;

namespace LibMpsseWrapper.Types;

[Flags]
public enum FtSpiTransferOptions : int
{
    SizeInBytes = 0x00000000,
    ChipselectEnable = 0x00000002,
    ChipselectDisable = 0x00000004,
}
