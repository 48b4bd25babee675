namespace Tobii.Interaction.Model
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Base class implementing IDisposable.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// 0 means live, 1 means disposed.
        /// </summary>
        private int _isDisposed;

        ~DisposableBase()
        {
            // Managed references may already be finalized here, so only native resources are
            // released.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            // The flag is set before release starts, so this reads true while release is still
            // running.
            get { return this._isDisposed == 1; }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        [DebuggerStepThrough]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // Only the first caller swaps 0 to 1 and releases; any concurrent or later call,
            // including the finalizer, returns here.
            if (Interlocked.CompareExchange(ref this._isDisposed, 1, 0) == 1)
            {
                return;
            }

            if (isDisposingManagedResources)
            {
                DisposeManagedResources();
            }

            DisposeNativeResources();
        }

        /// <summary>
        /// Disposes the managed resources owned by this instance.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// Disposes the native resources owned by this instance.
        /// </summary>
        protected virtual void DisposeNativeResources()
        {
        }
    }
}
