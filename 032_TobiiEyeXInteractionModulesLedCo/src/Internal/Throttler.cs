/*
 * Runs a callback on the thread pool at most once per interval, however often Invoke is called.
 * Invoke only sets an event. A one-shot timer callback waits on that event, runs the callback
 * under the lock, clears the event and re-arms itself after the period. Calls made while it waits
 * or during the delay collapse into one run. Disposing sets a flag and the event, so a waiting
 * callback wakes and leaves without running.
 */
using System;
using System.Threading;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    internal class Throttler : IDisposable
    {
        private readonly Func<bool> _func;
        private bool _isDisposing;
        private readonly ManualResetEvent _processEvent = new ManualResetEvent(false);
        private readonly object _isProcessingLock = new object();
        private readonly Timer _timer;
        private int _periodMilliseconds;
        private bool _disposed = false;

        public void SetInterval(TimeSpan interval)
        {
            lock (_isProcessingLock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("Cannot change interval after Throttler has been disposed");
                }

                // Negative intervals become 0 and large ones cap at int.MaxValue milliseconds. The
                // new value takes effect at the next re-arm.
                _periodMilliseconds = interval.TotalMilliseconds < 0 ? 0 : (int)Math.Min(interval.TotalMilliseconds, int.MaxValue);
            }
        }


        public Throttler(Func<bool> func, TimeSpan interval)
        {
            _func = func ?? throw new Exception("Cannot create new Throttler object - null parameter.");
            _periodMilliseconds = interval.TotalMilliseconds < 0 ? 0 : (int)Math.Min(interval.TotalMilliseconds, int.MaxValue);
            // A due time of 0 with period -1 fires once, immediately. That callback then blocks on
            // the event until the first Invoke.
            _timer = new Timer(TimerCallback, true, 0, -1);
        }

        public void Invoke()
        {
            lock (_isProcessingLock)
            {
                if (_disposed) { throw new ObjectDisposedException("This object have been disposed"); }
                if (_isDisposing) { return; }

                _processEvent.Set();
            }
        }

        private void TimerCallback(object state)
        {
            // The wait happens outside the lock, so Invoke can take the lock to set the event.
            _processEvent.WaitOne();

            lock (_isProcessingLock)
            {
                if (_isDisposing)
                {
                    return;
                }

                try
                {
                    _func?.Invoke();
                }
                catch (Exception)
                {
                    // An exception from func must not escape the thread-pool callback.
                }
                finally
                {
                    // Clearing after the call means any Invoke that was blocked on the lock
                    // meanwhile sets the event again, which causes one more run after the period.
                    _processEvent.Reset();
                    _timer.Change(_periodMilliseconds, -1);
                }
            }
        }

        public void Dispose()
        {
            //// Why full dispose:
            //// https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx#Anchor_2
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        ~Throttler()
        {
            //// Why the destructor is relied upon here:
            //// https://msdn.microsoft.com/en-us/library/ee787967(v=cs.20).aspx 
            //// Let us just hope the finalazation obeys: http://stackoverflow.com/a/425841
            Dispose(false);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            // From the finalizer only the flag is set; the managed objects are touched only on an
            // explicit Dispose.
            if (disposing)
            {
                lock (_isProcessingLock)
                {
                    _isDisposing = true;

                    _processEvent.Set();

                    _timer?.Dispose();

                    _processEvent?.Dispose();
                }
            }

            _disposed = true;
        }
    }
}
