/*
 * Adapts an IDisplayUtils and an IEdidDataInfoReader to IDisplayUtilsNativeMethods. Name lookups
 * turn an empty result into null, so a caller can walk display devices and their monitors by
 * increasing index until null comes back. The other methods pass a monitor instance id straight
 * through. The usual chain is display device name, then monitor device name, then an instance id
 * from GetMonitorByDeviceName, which the size, resolution, bounds, rotation, removability and EDID
 * methods take.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public sealed class NativeMethods : DisposableBase, IDisplayUtilsNativeMethods
    {
        private readonly IDisplayUtils _displayUtils;
        private readonly IEdidDataInfoReader _edidReader;

        #pragma warning disable 169
        private enum LogType
        {
            Info = 0,
            Warning = 1,
            Error = 2
        }
        #pragma warning restore 169

        #pragma warning disable 169
        private enum ResultCode
        {
            Success = 0,
            GeneralError = 1,
            ValueNotSet = 2,
            ErroneousInputArguments = 3
        }
        #pragma warning restore 169

        /// <summary>
        /// Both collaborators are stored as given. A null one causes a NullReferenceException on
        /// the first call that uses it.
        /// </summary>
        public NativeMethods(IDisplayUtils displayUtils, IEdidDataInfoReader edidReader)
        {
            _displayUtils = displayUtils;
            _edidReader = edidReader;
        }
       
        private void Callback(LogType logType, string message)
        {
            switch (logType)
            {
                case LogType.Info:
                    this.LogInfo($"Display Utils Native: {message}");
                    break;
                case LogType.Warning:
                    this.LogWarning($"Display Utils Native: {message}");
                    break;
                case LogType.Error:
                    this.LogError($"Display Utils Native: {message}");
                    break;
            }
        }

        public string GetDisplayDeviceName(int index)
        {
            // The display utilities give an empty name past the last device, and the enumeration
            // of the virtual screen ends at null.
            var displayDeviceName = _displayUtils.GetDisplayDeviceName(index);
            return string.IsNullOrEmpty(displayDeviceName) ? null : displayDeviceName;
        }

        /// <summary>
        /// Applies the same empty-to-null rule as GetDisplayDeviceName, so enumerating the monitors
        /// of one display device also stops at null.
        /// </summary>
        public string GetMonitorDeviceName(string displayDeviceName, int index)
        {
            var monitorDeviceName = _displayUtils.GetMonitorDeviceName(displayDeviceName, index);
            return string.IsNullOrEmpty(monitorDeviceName) ? null : monitorDeviceName;
        }

        public string GetMonitorByDeviceName(string monitorDeviceName)
        {
            return _displayUtils.GetMonitorDeviceInstanceId(monitorDeviceName);
        }
 
        /// <summary>
        /// The nullable result means a hint can be absent, and callers must handle null rather than
        /// expect a zero size.
        /// </summary>
        public Size? TryGetMonitorSizeHint(string monitorInstanceId)
        {
            return _displayUtils.GetMonitorPhysicalSize(monitorInstanceId);
        }

        public Size GetNativeResolution(string monitorInstanceId)
        {
            return _displayUtils.GetMonitorNativeResolution(monitorInstanceId);
        }

        public Rectangle GetDisplayDeviceBounds(string monitorInstanceId)
        {
            return _displayUtils.GetScreenBoundsPixels(monitorInstanceId);
        }

        public bool IsMonitorRemovable(string monitorInstanceId)
        {
            return _displayUtils.IsMonitorDeviceRemovable(monitorInstanceId);
        }

        public MonitorRotation GetMonitorRotation(string monitorInstanceId)
        {
            return _displayUtils.GetMonitorRotation(monitorInstanceId);
        }

        /// <summary>
        /// The reader's array is assigned to edidData as is, with no null or length check in this
        /// method.
        /// </summary>
        public void GetEdidData(string monitorInstanceId, out byte[] edidData)
        {
            edidData = _edidReader.ReadRawEdidDataInfo(monitorInstanceId);
        }
    }
}
