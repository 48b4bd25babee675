/*
 * Defines a disposable writer that takes a session header and entries, with a settable Flush flag.
 */
using System;
using Tobii.Statistics.Client.Common.Sessions;
namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface ISessionFileWriter : IDisposable
  {
    void Initialize(ISessionHeader header);
    void Write(Entry entry);
    bool Flush { get; set; }
  }
}
