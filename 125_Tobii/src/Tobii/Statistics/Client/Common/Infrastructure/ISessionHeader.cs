/*
 * Defines the session header fields: app name and version, client, machine and session Guids, UTC
 * start time, time-zone offset and session count.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface ISessionHeader
  {
    string App { get; }
    long Version { get; }

    Guid ClientGuid { get; }
    Guid MachineGuid { get; }
    Guid SessionGuid { get; }

    DateTime StartTimeUTC { get; }
    int TimeZoneOffset { get; }
    int SessionCount { get; }
  }
}
