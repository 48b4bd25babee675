using System;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    public static class ScreenAndDisplayConfigurationExtensions
    {
        /// <summary>
        /// Index of the first screen that matches, or -1.
        /// </summary>
        public static int FindScreen(this IScreenAndDisplayConfiguration configuration, Func<ScreenInformation, bool> match)
        {
            for (var index = 0; index < configuration.Screens.Count; index++)
            {
                if (match(configuration.Screens[index]))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Index of the screen whose bounds hold the point, in pixels, or -1 when it is on none.
        /// </summary>
        public static int TryGetScreenIndexFromPoint(this IScreenAndDisplayConfiguration configuration, Vector2 point)
        {
            return configuration.FindScreen(screen => screen.DeviceBounds.Contains(point));
        }

        public static bool IsValidScreenIndex(this IScreenAndDisplayConfiguration configuration, int screenIndex)
        {
            return screenIndex >= 0 && screenIndex < configuration.Screens.Count;
        }

        /// <summary>
        /// True when both points, in pixels, lie on one and the same screen.
        /// </summary>
        public static bool IsSameScreen(this IScreenAndDisplayConfiguration configuration, Vector2 point, Vector2 otherPoint)
        {
            var screenIndex = configuration.TryGetScreenIndexFromPoint(point);
            return screenIndex >= 0 && screenIndex == configuration.TryGetScreenIndexFromPoint(otherPoint);
        }

        /// <summary>
        /// True when a screen is shown on more than one monitor.
        /// </summary>
        public static bool IsAnyScreenDuplicated(this IScreenAndDisplayConfiguration configuration)
        {
            return configuration.Screens.Any(screen => screen.IsDuplicated);
        }

        /// <summary>
        /// The primary screen, or a default ScreenInformation when no screen is primary.
        /// </summary>
        public static ScreenInformation GetPrimaryScreen(this IScreenAndDisplayConfiguration configuration)
        {
            return configuration.PrimaryScreenIndex < 0 ? default : configuration.Screens[configuration.PrimaryScreenIndex];
        }
    }
}
