using System;
using System.Threading;

namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Represents an disposable object which has notification change.
    /// </summary>
    public abstract class DisposableObservableBase : ObservableBase, IDisposable
    {
        /// <summary>
        /// 0 while live and 1 once disposal has started. It is an int so that Interlocked can
        /// switch it atomically.
        /// </summary>
        private int _isDisposed;

        #region Destructor

        /// <summary>
        /// Destructor
        /// </summary>
        /// <remarks>See http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.71).aspx. </remarks>
        ~DisposableObservableBase()
        {
            // From the finalizer only native resources are released, since managed objects it
            // refers to may already have been finalized.
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether this object isDisposed or not.
        /// </summary>
        public bool IsDisposed
        {
            // True as soon as disposal begins, before the cleanup overrides have finished.
            get { return _isDisposed == 1; }
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Release allocated resources which must be disposed.
        /// </summary>
        /// <remarks>
        ///  The Dispose method leaves the managed object in a useable state (unlike ~ and Finalize). 
        /// </remarks>
        [System.Diagnostics.DebuggerStepThrough]
        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release allocated resources which must be disposed.
        /// </summary>
        /// <param name="isDisposingManagedResources">
        /// True, if it is also necessary to release managed resources.
        /// </param>
        /// <remarks>
        ///  The Dispose method leaves the managed object in a useable state (unlike ~ and Finalize). 
        ///  To reuse an object after calling Dispose, the user must provide complementary implementation, 
        ///  for instance a public method called Initialize, 
        ///  or reinvoke the constructor if the class has a finalizer and therefore implements IDisposable. 
        ///  You should call Dispose if you are calling methods on an object that implements IDisposable; 
        ///  often this is done within a using statement. 
        ///  When implementing this pattern, you are providing users of the class with an alternate way of 
        ///  clearing up resources, without waiting for the garbage collector to finalize the object.
        /// </remarks>
        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // Make the code thread safe
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;

            // Only the first caller, from Dispose or the finalizer, reaches here. Later calls
            // return above.
            if (isDisposingManagedResources)
            {
                DisposeManagedResources();
            }

            // Native cleanup runs on both paths, after managed cleanup.
            DisposeNativeResources();
        }

        /// <summary>
        /// When overridden in a derived class, releases the managed resources manually or automatically.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// When overridden in derived class, releases the native resources manually.
        /// </summary>
        protected virtual void DisposeNativeResources()
        {
        }

        #endregion
    }
}
