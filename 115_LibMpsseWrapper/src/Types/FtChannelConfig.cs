/*
 * Holds the channel settings passed by ref to SPI_InitChannel; the field order fixes the native
 * layout.
 */
namespace LibMpsseWrapper.Types;

public struct FtChannelConfig
{
    public int ClockRate;
    public byte LatencyTimer;
    public FtConfigOptions configOptions;
    public int Pin;
    public short reserved;
}
