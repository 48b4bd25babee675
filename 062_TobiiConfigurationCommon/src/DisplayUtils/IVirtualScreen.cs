/*
 * Models the desktop across all display devices, with screens, devices and bounds looked up by
 * monitor instance id. It also steps to the next or previous device and raises an event when
 * display settings change. Init is separate from construction, and the type is disposable.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public interface IVirtualScreen : IDisposable
    {
        event EventHandler DisplaySettingsChanged;
        
        #region Position properties

        double AspectRatio { get; }

        IEnumerable<IDisplayDevice> AllSystemDisplayDevices { get; }

        int DisplayDevicesCount { get; }

        IDisplayDevice PrimaryDisplayDevice { get; }

        #endregion
      
        void Init();

        Rectangle GetScreenBounds(string monitorInstanceId);

        IScreen FindScreen(string monitorInstanceId);

        IDisplayDevice FindDisplayDevice(string monitorInstanceId);

        IDisplayDevice GetNextDisplayDevice(string monitorInstanceId);

        IDisplayDevice GetPreviousDisplayDevice(string monitorInstanceId);

        bool MonitorHasRecommendedAspectRatio(string monitorInstanceId);
    }

    /// <summary>
    /// Orientation of a monitor; zero is Unknown.
    /// </summary>
    public enum MonitorOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }
}
