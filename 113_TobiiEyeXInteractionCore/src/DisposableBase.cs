/*
 * Gives derived classes a once-only disposal hook: Dispose and Dispose(bool) share an atomic flag,
 * so DisposeManagedResources runs at most once. CheckDisposed lets members throw
 * ObjectDisposedException after disposal.
 */
namespace Tobii.EyeX.Interaction.Core
{
    using System;
    using System.Threading;

    public class DisposableBase : IDisposable
    {
        private volatile int _isDisposed;

        protected DisposableBase()
        {
            this._isDisposed = 0;
        }

        public bool IsDisposed
        {
            get { return this._isDisposed == 1; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool isDisposingManagedResources)
        {
            // The atomic swap lets only the first caller through, even across threads. The flag is
            // set even when false is passed, so a later Dispose(true) skips cleanup.
            if (Interlocked.CompareExchange(ref this._isDisposed, 1, 0) == 1)
            {
                return;
            }

            if (isDisposingManagedResources)
            {
                this.DisposeManagedResources();
            }
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void CheckDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }
    }
}
