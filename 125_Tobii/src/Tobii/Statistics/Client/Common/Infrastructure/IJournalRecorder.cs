/*
 * Defines a recorder that logs a keyed record against a session Guid with extra arguments.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface IJournalRecorder
  {
    void Record(string key, Guid session, params object[] args);
  }
}
