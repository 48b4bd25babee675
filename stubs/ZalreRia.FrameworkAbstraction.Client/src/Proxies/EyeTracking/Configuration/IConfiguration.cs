// Stands in for the eye-tracking framework client's configuration proxy (see HostManager.cs).
using System;
using System.Windows.Forms;

namespace ZalreRia.FrameworkAbstraction.Client.Proxies.EyeTracking.Configuration
{
    public interface IConfiguration
    {
        /// <summary>The screen the eye tracker is mounted on.</summary>
        Screen EyeTrackedScreen { get; }

        event EventHandler<ScreenChangedEventArgs> EyeTrackedScreenChanged;
    }

    public class ScreenChangedEventArgs : EventArgs
    {
        public ScreenChangedEventArgs(Screen screen)
        {
            Screen = screen;
        }

        public Screen Screen { get; private set; }
    }
}
