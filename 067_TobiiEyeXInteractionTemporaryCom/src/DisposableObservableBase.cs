/*
 * Adds a once-only dispose pattern to property-change notification. Dispose and the finalizer both
 * go through Dispose(bool), and subclasses override the managed and native cleanup hooks.
 */
namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Threading;

    public abstract class DisposableObservableBase : ObservableBase, IDisposable
    {
        ~DisposableObservableBase()
        {
            Dispose(false);
        }

        public bool IsDisposed { get { return _isDisposed == 1; } }

        [System.Diagnostics.DebuggerStepThrough]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposingManagedResources)
        {
            // An atomic swap from 0 to 1 lets only the first caller, on any thread, run the hooks;
            // any later call returns at once.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }

            // Managed hooks run only from Dispose(), never from the finalizer.
            if (isDisposingManagedResources)
            {
                DisposeManagedResources();
            }

            DisposeNativeResources();
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeNativeResources()
        {
        }

        private int _isDisposed;
    }
}
