/*
 * Defines a clock source that reports its tick count, its tick frequency and whether it is high
 * resolution.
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
