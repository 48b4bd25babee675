using System.Drawing.Imaging;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public interface IDisplayUtilsNativeMethods
    {
        /// <summary>
        /// This method will return the bounds of the first display device's display mode. An important difference
        /// from the way .NET handles it here is that the -Location- is taken into account.
        /// It accepts a simple instance Id as input, and this method will read the correct -raw- input that is externally managed.
        /// </summary>
        /// <param name="monitorInstanceId">monitorInstanceId</param>
        /// <returns>Bounds from device interface</returns>
        Rectangle GetDisplayDeviceBounds(string monitorInstanceId);

        /// <summary>
        /// Enumerates display devices by index.
        /// </summary>
        string GetDisplayDeviceName(int index);

        /// <summary>
        /// Enumerates the monitors of one display device by index.
        /// </summary>
        string GetMonitorDeviceName(string displayDeviceName, int index);

        string GetMonitorByDeviceName(string monitorDeviceName);

        /// <summary>
        /// Returns null when no size hint is available for the monitor.
        /// </summary>
        Size? TryGetMonitorSizeHint(string monitorInstanceId);

        Size GetNativeResolution(string monitorInstanceId);

        bool IsMonitorRemovable(string monitorInstanceId);

        MonitorRotation GetMonitorRotation(string monitorInstanceId);


        /// <summary>
        /// Raw EDID bytes are returned through the out parameter.
        /// </summary>
        void GetEdidData(string monitorInstanceId, out byte[] edidData);
    }
}
