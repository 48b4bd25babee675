using System;
using System.Linq;
using Tobii.EyeX.Troubleshoot.NativeWinApi;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Displays = Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Troubleshoot.Monitor
{
    /// <summary>
    /// A monitor's EDID data as the troubleshooter reads it. A Hawk monitor (an external display that carries an eye
    /// tracker) holds the tracker's identifier in its EDID serial number bytes; other monitors leave them zero.
    /// </summary>
    public class EdidDataInfo : Displays.EdidDataInfo
    {
        public EdidDataInfo(Displays.EdidDataInfo edidDataInfo)
            : base(edidDataInfo.MonitorSerialNumber, edidDataInfo.MonitorSizeHint, edidDataInfo.NativeResolution, edidDataInfo.EyeTrackerIdentifierBytes, edidDataInfo.MonitorIdentifierBytes)
        {
        }

        public bool IsHawkMonitor => EyeTrackerIdentifierBytes.Any(b => b != 0);
    }

    public static class EdidDataInfoReader
    {
        /// <summary>
        /// Never null: a monitor without readable EDID data gets empty data, and a warning is reported.
        /// </summary>
        public static EdidDataInfo ReadEdidDataInfo(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, IReporter reporter)
        {
            var edidDataInfo = new Displays.EdidDataInfoReader().ReadEdidDataInfo(hDevInfo, ref deviceInfoData);
            if (edidDataInfo == null)
            {
                reporter.ReportProgress(new ProgressInfo(ScanningSteps.None, ProgressInfoType.Warning, "Failed to read EDID data from monitor"));
                edidDataInfo = new Displays.EdidDataInfo(string.Empty, Size.Empty, Size.Empty, new byte[0], new byte[0]);
            }

            return new EdidDataInfo(edidDataInfo);
        }
    }
}
