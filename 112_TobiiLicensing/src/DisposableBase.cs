namespace Tobii.Licensing
{
    using System;

    /// <summary>
    /// Base class for implementing IDisposable
    /// </summary>
    [CLSCompliant(true)]
    public abstract class DisposableBase : IDisposable
    {
        /// <summary>
        /// True if this instance has been disposed
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Lock object for serializing access to this instance
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Finalizer
        /// </summary>
        ~DisposableBase()
        {
            // Runs only if Dispose() was never called. It passes false so subclasses skip managed
            // objects that may already be finalized.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether the object has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._isDisposed;
                }
            }
        }

        /// <summary>
        /// Releases all resources used by this instance
        /// </summary>
        public void Dispose()
        {
            // The lock makes concurrent Dispose calls run Dispose(true) once; later calls return
            // early.
            lock (this._lockObject)
            {
                if (this._isDisposed)
                {
                    return;
                }

                this.Dispose(true);
                // The flag is set only after Dispose(true) returns. If that throws, a later
                // Dispose retries and the finalizer stays registered.
                this._isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Releases unmanaged and some managed resources.
        /// </summary>
        /// <param name="disposeManaged">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }
}
