namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// What the monitor device list and its EDID tell about one monitor.
    /// </summary>
    public class MonitorInfo
    {
        public MonitorInfo(string deviceInstanceId, string hardwareId, bool isRemovable, MonitorRotation rotation, EdidDataInfo edidDataInfo)
        {
            DeviceInstanceId = deviceInstanceId;
            HardwareId = hardwareId;
            IsRemovable = isRemovable;
            Rotation = rotation;
            EdidDataInfo = edidDataInfo;
        }

        public string DeviceInstanceId { get; }

        public string HardwareId { get; }

        public bool IsRemovable { get; }

        public MonitorRotation Rotation { get; }

        /// <summary>
        /// Null when the monitor has no readable EDID.
        /// </summary>
        public EdidDataInfo EdidDataInfo { get; }
    }
}
