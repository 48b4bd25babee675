/*
 * Uses the same once-only disposal guard as DisposableBase, but offers only the parameterless
 * Dispose, which runs DisposeManagedResources on the first call.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
    using System;
    using System.Threading;

    public class DisposableBaseWithoutFinalizer : IDisposable
    {
        private int _isDisposed;

        protected DisposableBaseWithoutFinalizer()
        {
            this._isDisposed = 0;
        }

        public bool IsDisposed
        {
            get { return this._isDisposed == 1; }
        }

        public void Dispose()
        {
            // CompareExchange flips 0 to 1 atomically, so repeated or concurrent calls return here
            // and cleanup runs at most once.
            if (Interlocked.CompareExchange(ref this._isDisposed, 1, 0) == 1)
            {
                return;
            }

            this.DisposeManagedResources();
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
