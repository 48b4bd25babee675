/*
 * Gives static access to the window foregrounder stored by Init. Init must run first, since the
 * other methods call through the stored instance with no null check.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Configuration.Common.Utils
{
    public static class WindowUtils
    {
        private static IWindowForegrounder _windowForegrounder;

        public static void Init(IWindowForegrounder windowForegrounder)
        {
            _windowForegrounder = windowForegrounder;
        }

        public static bool SetAsForeground(Window window)
        {
            return _windowForegrounder.SetAsForeground(window);
        }

        public static void SetTopMost(Window window)
        {
            _windowForegrounder.SetTopMost(window);
        }
    }
}
