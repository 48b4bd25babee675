/*
 * Defines a disposable recorder that accepts entries and exposes its recording level and the timer
 * it uses.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common
{
  public interface IStatistics : IDisposable
  {
    void Record(Entry entry);
    Level RecordingLevel { get; }
    ITimer Timer { get; }
  }
}
