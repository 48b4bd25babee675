using System;
using System.Threading;

/// <summary>
///     Base class for defining objects that needs to handle resource management. Implements the dispose pattern along with
///     thread-safe checking of disposal status.
/// </summary>
/// <remarks>
///     The dispose pattern is described at
///     http://msdn.microsoft.com/en-us/library/system.idisposable.dispose%28v=vs.110%29.aspx
/// </remarks>
namespace Tobii.Tech.NETCommon.ClrExtensions {
    public class DisposableBase : IDisposable {
        /// <summary>
        /// 0 means live and 1 means disposed; only the CompareExchange in Dispose(bool) moves it to
        /// 1, and nothing sets it back.
        /// </summary>
        private volatile int _isDisposed = 0;

        protected DisposableBase() {
            _isDisposed = 0;
        }

        /// <summary>
        ///     Gets a value indicating whether or not this instance is disposed.
        /// </summary>
        public bool IsDisposed => _isDisposed == 1;

        /// <summary>
        ///     Free managed resources held by this instance.
        /// </summary>
        public void Dispose() {
            Dispose(isDisposingManagedResources: true);

            // No finalizer in this class so prevent it via this method.
            // Should not be called in finalizer as that may lead to using already disposed object in application code.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Set this instance's disposed state.
        /// </summary>
        /// <param name="isDisposingManagedResources">
        ///     True if disposing of managed and unmanaged resources or false if disposing only
        ///     of unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool isDisposingManagedResources) {
            // CompareExchange sets the flag from 0 to 1 atomically, so when several threads call
            // this at once exactly one sees 0 returned and goes on; every later or concurrent
            // caller sees 1 and returns, so DisposeManagedResources runs at most once.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1) {
                //  Already disposed. No double rinse.
                return;
            }

            // Called with false, the flag is still set, so a later Dispose() returns early and
            // managed resources are never freed.
            if (isDisposingManagedResources) {
                DisposeManagedResources();
            }

            DisposeNativeResources();
        }

        /// <summary>
        ///     Free managed resources.
        /// </summary>
        protected virtual void DisposeManagedResources() {
        }

        /// <summary>
        ///     Free native resources; runs on every first Dispose, with or without managed resources.
        /// </summary>
        protected virtual void DisposeNativeResources() {
        }

        /// <summary>
        ///     Checks whether or not this instance is disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown if this instance is already disposed when this method was called.</exception>
        protected virtual void CheckDisposed() {
            // Reads the volatile flag, so a disposal on another thread is seen here.
            if (IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
