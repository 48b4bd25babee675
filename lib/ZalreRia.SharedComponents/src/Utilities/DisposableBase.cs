namespace ZalreRia.SharedComponents.Utilities
{
    using System;

    /// <summary>
    /// Base class for implementing IDisposable; Dispose(bool) runs once.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposeManaged">True to release managed resources as well.</param>
        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }
}
