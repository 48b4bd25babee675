namespace Tobii.GazeViewer.Common
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// The UI thread's dispatcher, as the gaze sources use it.
    /// </summary>
    public interface IDispatcherWrapper
    {
        bool CheckAccess();

        void BeginInvoke(Delegate method, params object[] args);

        void BeginInvoke(DispatcherPriority priority, Delegate method, object arg);
    }
}
