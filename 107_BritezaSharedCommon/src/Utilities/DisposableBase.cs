using System;

namespace Briteza.Shared.Common.Utilities
{
    /// <summary>
    /// Provides basic thread-safe dispose support, implementing the dispose pattern, to classes.
    /// </summary>
    public class DisposableBase : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Briteza.Shared.Common.Utilities.DisposableBase" /> class.
        /// </summary>
        public DisposableBase()
        { }
        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so overrides must not touch other managed objects from this
        /// path; it only runs when Dispose was never called.
        /// </summary>
        ~DisposableBase()
        {
            Dispose(false);
        }

        private readonly object _lockObject = new object();
        private bool _isDisposed = false;
        
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed 
        {
             get
             {
                 lock(_lockObject)
                 {
                     return _isDisposed;
                 }
             }
        }
        
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
		{
            // The lock makes concurrent Dispose calls run the override at most once; later calls
            // return early.
            lock(_lockObject)
            {
    			if (this._isDisposed)
                {
                    return;
                }
                
                this.Dispose(true);
                // The flag is set only after the override returns, so if it throws, the instance
                // stays undisposed and a later Dispose retries.
                this._isDisposed = true;
                GC.SuppressFinalize(this);
            }
		}

		#endregion
        
        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        /// <param name="disposeManaged">if set to <c>true</c>, managed resources are released as well.</param>
        protected virtual void Dispose(bool disposeManaged)
        { }
    }
}
