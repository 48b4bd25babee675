/*
 * Defines a read-only view of the current session's Guid and start time.
 */
using System;

namespace Tobii.Statistics.Client.Common.Sessions
{
  public interface ISessionManager
  {
    Guid SessionID { get; }
    DateTime SessionStarted { get; }
  }
}
