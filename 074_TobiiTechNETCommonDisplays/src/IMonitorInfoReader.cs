namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Monitor info retriever intended for retrieval of monitor rotation
    /// </summary>
    public interface IMonitorInfoReader
    {
        /// <summary>
        /// Returns one entry per monitor, used to look up rotation.
        /// </summary>
        MonitorInfo[] GetMonitorInformation();
    }
}
