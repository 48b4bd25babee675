/*
 * Runs queued actions one after another on a single background thread. AddCall appends a call
 * under _lock and sets _callAvailable; ThreadMain wakes, takes the whole queue under the same lock
 * and runs the calls outside it, so adding a call never waits for a running action. Flush queues a
 * call that sets an event and waits for it, which shows that every earlier call has finished.
 * Dispose tells the owner, flushes briefly, clears _process and joins the thread; after that
 * IsThreadStopped is true and any further Dispose returns at once.
 */
namespace Tobii.Experience.Streaming.DeviceAdapter.Caller
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Logging.Abstractions;

  internal class ThreadCaller : ICaller
  {
    private readonly List<ICall> _callQueue = new List<ICall>();
    private readonly object _lock = new object();
    private readonly object _disposeLock = new object();
    private readonly Action<ThreadCaller> _willBeDisposed;

    private readonly AutoResetEvent _callAvailable = new AutoResetEvent(false);
    private bool _process = true;
    private Thread _thread;

    /// <summary>
    /// willBeDisposed is called from Dispose so the owner can drop its reference;
    /// postponeThreadStart leaves the thread unstarted until StartThread runs.
    /// </summary>
    public ThreadCaller(Action<ThreadCaller> willBeDisposed, bool postponeThreadStart = false)
    {
      _willBeDisposed = willBeDisposed;
      _thread = new Thread(ThreadMain);
      _thread.Name = @"Caller" + _thread.ManagedThreadId;
      if (!postponeThreadStart)
      {
        StartThread();
      }
    }

    internal void StartThread()
    {
      _thread.Start();
    }

    internal bool IsThreadStopped => _thread == null;

    public void AddCall<T>(T param, Action<T> call)
    {
      lock (_lock)
      {
        // The value is captured now and the wrapping delegate returns it, so the action gets the
        // parameter as it was when queued.
        _callQueue.Add(new Call<T>(() => param, call));
      }

      _callAvailable.Set();
    }

    public void AddCall<T>(Func<T> param, Action<T> call)
    {
      lock (_lock)
      {
        // Unlike the overload above, param is called on the worker thread just before the action
        // runs, not when the call is queued.
        _callQueue.Add(new Call<T>(param, call));
      }

      _callAvailable.Set();
    }

    public bool Flush(TimeSpan? timeout = null)
    {
      var flushedEvent = new ManualResetEvent(false);
      AddCall(flushedEvent, SetSignal);

      // Calls run in queue order, so the event is set only after every call queued before it;
      // without a timeout the wait is five seconds.
      var signaled = flushedEvent.WaitOne(timeout ?? TimeSpan.FromSeconds(5));
      if (signaled)
      {
        flushedEvent.Dispose();
      }

      return signaled;
    }

    private static void SetSignal(EventWaitHandle flushedEvent)
    {
      flushedEvent.Set();
    }

    private void ThreadMain()
    {
      try
      {
        while (_process)
        {
          // The 20 ms timeout lets the loop re-check _process even when no signal arrives.
          if (_callAvailable.WaitOne(TimeSpan.FromMilliseconds(20)))
          {
            ICall[] calls;
            lock (_lock)
            {
              // The copy and clear under the lock take one batch; calls added while it runs wait
              // for the next wake-up.
              calls = _callQueue.ToArray();
              _callQueue.Clear();
            }

            foreach (var call in calls)
            {
              try
              {
                call.Perform();
              }
              catch (Exception ex) when (!(ex is ThreadAbortException))
              {
                // A failing call is logged and the batch goes on with the next call.
                this.LogWarning("Caller exception: ", ex);
              }
            }
          }
        }
      }
      catch (ThreadAbortException ex)
      {
        this.LogDebug("Caller aborted: ", ex);
      }
      catch (Exception ex)
      {
        // An exception outside the calls ends the loop and the thread, and later calls are never run.
        this.LogWarning("Caller exception: ", ex);
      }
    }

    public void Dispose()
    {
      lock (_disposeLock)
      {
        if (IsThreadStopped)
        {
          return;
        }

        _willBeDisposed(this);

        // Gives already queued calls up to 100 ms to finish before the loop is told to stop.
        Flush(TimeSpan.FromMilliseconds(100));

        _process = false;

        // The empty call sets _callAvailable, so a waiting loop wakes at once and sees that
        // _process is false.
        AddCall(0, d => { });

        // Thread.Join throws on a thread that was never started, so a postponed caller that was
        // never started is simply dropped.
        if (_thread.ThreadState != ThreadState.Unstarted)
        {
          _thread.Join();
        }

        _thread = null;
      }
    }

    private interface ICall
    {
      void Perform();
    }

    private class Call<T> : ICall
    {
      private readonly Func<T> _valueFunc;
      private readonly Action<T> _action;

      public Call(Func<T> valueFunc, Action<T> action)
      {
        _valueFunc = valueFunc;
        _action = action;
      }

      public void Perform()
      {
        _action(_valueFunc());
      }
    }
  }
}
