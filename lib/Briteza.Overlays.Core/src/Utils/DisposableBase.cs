using System;

namespace Briteza.Overlays.Core.Utils
{
    /// <summary>
    /// Dispose pattern base: Dispose() calls Dispose(true), the finalizer Dispose(false).
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }
}
