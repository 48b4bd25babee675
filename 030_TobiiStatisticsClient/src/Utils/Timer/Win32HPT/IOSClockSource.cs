/*
 * Clock source exposing tick count, ticks per second and a resolution flag.
 */
namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
    public interface IOSClockSource
    {
        bool IsHighResolutionClockSource { get; }
        long Frequency { get; }
        long TickCount { get; }
    }
}
