using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Container holding available screen and connected display configurations
    /// </summary>
    public interface IScreenAndDisplayConfiguration
    {
        /// <summary>
        /// Wether or not rhis <see cref="IScreenAndDisplayConfiguration"/> contains any <see cref="Screens"/>
        /// </summary>
        bool HasScreens { get; }

        /// <summary>
        /// Returned element points to where in the returned <see cref="Screens"/> list the primary screen can be found
        /// </summary>
        int PrimaryScreenIndex { get; }

        /// <summary>
        /// Contained <see cref="ScreenInformation"/>. If filled the list contains at least one item and does never contain
        /// duplicates
        /// </summary>
        IReadOnlyList<ScreenInformation> Screens { get; }

        /// <summary>
        /// Dump of physical displays enumerated throughout the screen enumeration process
        /// </summary>
        IEnumerable<IDisplayDevice> DisplayDevices { get; }
    }
}
