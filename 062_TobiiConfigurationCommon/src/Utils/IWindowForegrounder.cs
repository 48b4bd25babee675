/*
 * Window focus helpers: check or set the foreground window, and make a window topmost.
 */
using System.Windows;

namespace Tobii.Configuration.Common.Utils
{
    public interface IWindowForegrounder
    {
        bool IsForegroundWindow(Window window);

        bool SetAsForeground(Window window);

        void SetTopMost(Window window);
    }
}
