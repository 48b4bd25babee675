namespace Tobii.GazeSelection.Common.DisplayAreaHandling
{
    using System;

    /// <summary>
    /// Whether the engine's display setup tool is open (the taskbar keeps out of its way).
    /// </summary>
    public interface IDisplaySetupStateProvider : IDisposable
    {
        event EventHandler<DisplaySetupStateChangedEventArgs> DisplaySetupStateChanged;

        bool IsDisplaySetupInProgress { get; }
    }

    public class DisplaySetupStateChangedEventArgs : EventArgs
    {
        public DisplaySetupStateChangedEventArgs(bool isDisplaySetupInProgress)
        {
            IsDisplaySetupInProgress = isDisplaySetupInProgress;
        }

        public bool IsDisplaySetupInProgress { get; private set; }
    }
}
