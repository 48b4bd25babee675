/*
 * Delivers progress values by posting the handler call to the SynchronizationContext current at
 * construction, so handlers run in the creating thread's context, such as the UI thread.
 */
using System;
using System.Threading;

namespace Tobii.GazeViewer.Visualization
{
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
    public class Progress<T> : IProgress<T>
    {
        readonly Action<T> _handler;
        readonly SynchronizationContext _synchronizationContext;

        public Progress(Action<T> handler)
        {
            _handler = handler;
            _synchronizationContext = SynchronizationContext.Current;
        }

        public void Report(T value)
        {
            if (_handler == null) return;
            
            // Post is asynchronous, so Report returns before the handler runs.
            _synchronizationContext.Post(arg => _handler((T) arg), value);
        }
    }
#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
}
