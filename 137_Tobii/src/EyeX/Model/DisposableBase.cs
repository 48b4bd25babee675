/*
 * Provides a dispose pattern where cleanup runs at most once: Dispose and the finalizer both call
 * Dispose(bool), which frees managed resources only when reached from Dispose and native resources
 * in either case.
 */
namespace Tobii.EyeX.Model
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public abstract class DisposableBase : IDisposable
    {
        private int _isDisposed;

        ~DisposableBase()
        {
            this.Dispose(false);
        }

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed == 1;
            }
        }

        [DebuggerStepThrough]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // The atomic swap from 0 to 1 lets only the first caller on any thread run cleanup, so
            // later calls return at once.
            if (Interlocked.CompareExchange(ref this._isDisposed, 1, 0) == 1)
            {
                return;
            }

            if (isDisposingManagedResources)
            {
                this.DisposeManagedResources();
            }

            this.DisposeNativeResources();
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeNativeResources()
        {
        }
    }
}
