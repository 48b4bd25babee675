using System;
using System.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class DisposableBase : IDisposable
    {
        private int _isDisposed;

        protected DisposableBase()
        {
            _isDisposed = 0;
        }

        public bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        /// <summary>
        /// Disposes the instance. Calling from multiple threads or more than once is allowed. Any call after the first
        /// one will do nothing.
        /// </summary>
        public void Dispose()
        {
            // CompareExchange flips the flag from 0 to 1 atomically, so exactly one caller sees 0
            // and runs cleanup; concurrent or later calls see 1 and return.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;

            // Runs only once per instance, after the flag is set.
            DisposeManagedResources();
        }

        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// Call at the start of public work in derived types.
        /// </summary>
        protected virtual void CheckDisposed()
        {
            if(IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
