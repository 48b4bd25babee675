/*
 * Base for the standard dispose pattern: subclasses override Dispose(bool), which gets true from
 * Dispose() and false from the finalizer.
 */
using System;

namespace Briteza.Bundle.Utils
{
    public class DisposableBase : IDisposable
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
