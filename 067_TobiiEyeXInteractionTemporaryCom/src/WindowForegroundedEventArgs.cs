/*
 * Event data carrying one native window handle, fixed at construction and read-only afterwards.
 */
using System;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    public class WindowForegroundedEventArgs : EventArgs
    {
        public WindowForegroundedEventArgs(IntPtr windowHandle)
        {
            WindowHandle = windowHandle;
        }

        public IntPtr WindowHandle { get; private set; }
    }
}
