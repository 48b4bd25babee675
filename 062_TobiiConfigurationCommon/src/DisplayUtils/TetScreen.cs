/*
 * Holds one monitor's bounds, native aspect ratio, instance id and global index as values fixed by
 * the constructor. Its string form is a cleaned-up device name.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public class TetScreen : IScreen
    {
        private string _monitorDeviceName;

        public TetScreen(string monitorDeviceName, string monitorInstanceId, AspectRatio nativeAspectRatio, Rectangle bounds, int monitorIndex)
        {
            // Removes every \\.\ sequence and turns the remaining backslashes into spaces, so
            // \\.\DISPLAY1\Monitor0 becomes DISPLAY1 Monitor0. A null name throws here.
            _monitorDeviceName = monitorDeviceName.Replace("\\\\.\\", "").Replace("\\", " "); ;
            MonitorInstanceId = monitorInstanceId;
            NativeAspectRatio = nativeAspectRatio;
            Bounds = bounds;
            MonitorIndex = monitorIndex;
        }

        public Rectangle Bounds { get; private set; }

        public AspectRatio NativeAspectRatio { get; private set; }

        public string MonitorInstanceId { get; private set; }

        public int MonitorIndex { get; private set; }

        public override string ToString()
        {
            return _monitorDeviceName;
        }
    }
}
