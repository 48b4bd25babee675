/*
 * Defines a disposable read-side view of a stored session, giving its header, its list of entries
 * and a JSON form.
 */
using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface ISessionFile : IDisposable
  {
    ISessionHeader Header { get; }
    IList<Entry> Entries();

    string JSON { get; }
  }
}
