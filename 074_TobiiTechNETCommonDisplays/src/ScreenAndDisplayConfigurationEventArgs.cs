using System;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// The configuration before and after a display settings change.
    /// </summary>
    public class ScreenAndDisplayConfigurationEventArgs : EventArgs
    {
        public ScreenAndDisplayConfigurationEventArgs(IScreenAndDisplayConfiguration previous, IScreenAndDisplayConfiguration current)
        {
            Previous = previous;
            Current = current;
        }

        public IScreenAndDisplayConfiguration Previous { get; }

        public IScreenAndDisplayConfiguration Current { get; }
    }
}
