/*
 * Event data carrying the handle of a window whose cached information WindowInfoManager has
 * dropped.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public class WindowChangedEventArgs : EventArgs
    {
        public IntPtr WindowHandle { get; set; }
    }
}
