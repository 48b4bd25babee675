namespace Tobii.GazeViewer.Common
{
    using System;
    using System.Windows.Threading;

    public class DispatcherWrapper : IDispatcherWrapper
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            _dispatcher.BeginInvoke(method, args);
        }

        public void BeginInvoke(DispatcherPriority priority, Delegate method, object arg)
        {
            _dispatcher.BeginInvoke(priority, method, arg);
        }
    }
}
