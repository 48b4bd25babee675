/*
 * Creates ThreadCaller instances and keeps each in _callers until its Dispose calls back into
 * RemoveCaller; FlushAll flushes the tracked callers one by one, each with the given timeout.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Caller
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Creates callers.
  /// </summary>
  public class ThreadCallerFactory : ICallerFactory
  {
    public ICaller Create()
    {
      return CreateThreadCaller();
    }

    internal ThreadCaller CreateThreadCaller(bool postponeThreadStart = false)
    {
      // RemoveCaller is passed as the dispose hook, so a caller stays in the list until it is
      // disposed.
      var caller = new ThreadCaller(RemoveCaller, postponeThreadStart);
      _callers.Add(caller);

      return caller;
    }

    internal void RemoveCaller(ThreadCaller caller)
    {
      _callers.Remove(caller);
    }

    public void FlushAll(TimeSpan? timeout = null)
    {
      foreach (var caller in _callers)
      {
        caller.Flush(timeout);
      }
    }

    private readonly List<ThreadCaller> _callers = new List<ThreadCaller>();
  }
}
