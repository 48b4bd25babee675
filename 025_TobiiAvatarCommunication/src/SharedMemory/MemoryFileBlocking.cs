/*
 * Adds cross-process synchronization to the memory file with a named mutex for Lock/Unlock and a
 * named manual-reset event for the data-available flag. Both names are built from the file name
 * and Salt, so every process opening the same name shares them.
 */
using System;
using System.Threading;

namespace Tobii.AvatarCommunication.SharedMemory
{
    internal class MemoryFileBlocking : MemoryFileBase
    {
        private Mutex _dataMutex;

        private EventWaitHandle _dataReadyEvent;

        public MemoryFileBlocking(string name, long maxSize) : base(name, maxSize)
        {
            try
            {
                _dataMutex = new Mutex(false, name + " data mutex " + Salt);
                // Manual reset keeps the event signaled until Reset, so waiting on it does not
                // clear it.
                _dataReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Name + " data ready event " + Salt);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetDataAvailable(bool available)
        {
            if (available)
                _dataReadyEvent.Set();
            else
                _dataReadyEvent.Reset();
        }

        public override bool WaitForDataAvailable(TimeSpan timeout)
        {
            return _dataReadyEvent.WaitOne(timeout);
        }

        public override bool Lock(TimeSpan timeout)
        {
            try
            {
                // WaitOne returns false when the timeout runs out without the mutex.
                return _dataMutex.WaitOne(timeout);
            }
            catch (AbandonedMutexException)
            {
                // The mutex is acquired even when a previous owner exited without releasing it, so
                // this counts as locked.
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public override void Unlock()
        {
            // A Mutex can only be released by the thread that acquired it, so Unlock must run on
            // the thread that called Lock.
            _dataMutex.ReleaseMutex();
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _dataMutex?.Dispose();
            _dataMutex = null;
            _dataReadyEvent?.Dispose();
            _dataReadyEvent = null;
        }
    }
}
