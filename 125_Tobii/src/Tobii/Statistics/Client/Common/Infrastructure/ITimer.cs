/*
 * Defines a clock that reports the current UTC time and its time-zone information.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface ITimer
  {
    DateTime UTCTimeNow();
    TimeZoneInfo TimeZoneInfo { get; }
  }
}
