using System;
using System.Threading;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Base implementation of a disposable object.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// 0 while live, 1 once disposal has begun. It changes only through Interlocked, so exactly
        /// one caller wins.
        /// </summary>
        private int _isDisposed;

        /// <summary>
        /// Finalizes an instance of the <see cref="DisposableBase" /> class.
        /// </summary>
        ~DisposableBase()
        {
            // Finalizer path passes false, because other managed objects may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public void Dispose()
        {
            Dispose(true);
            // After a full dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources associated with this object.
        /// </summary>
        /// <param name="isDisposingManagedResources">
        /// True if managed and unmanaged resources should be disposed. False if only unmanaged resources should be disposed.
        /// </param>
        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // Make sure this gets invoked only once.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                // Losing callers return here, including when Dispose and the finalizer race on
                // different threads.
                return;
            }

            // IsDisposed already reads true while the resources below are still being released.
            if (isDisposingManagedResources)
            {
                DisposeManagedResources();
            }

            // Native resources are released on both the Dispose and the finalizer path.
            DisposeNativeResources();
        }

        /// <summary>
        /// Releases managed resources held by this object.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// Releases native resources held by this object.
        /// </summary>
        protected virtual void DisposeNativeResources()
        {
        }
    }
}
