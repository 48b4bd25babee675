/*
 * Checks that a connected Hawk monitor carries the eye tracker's serial number in its EDID data.
 * The serial number string is turned into expected hex bytes. All monitors are then read through
 * MonitorInfoReader, with this analyser as reporter, and filtered to those whose EDID marks them
 * as Hawk. Each one's tracker identifier bytes are compared with the expected hex. Error paths set
 * Passed to false, and only a run that gets past all early returns and the catch reports Done.
 */
using System;
using System.Linq;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Monitor
{
    public class HawkMonitorAnalyser : ComponentAnalyserBase
    {
        /// <summary>
        /// A null or empty value stops the analysis with an error before any serial number parsing
        /// or monitor reading.
        /// </summary>
        private readonly string _eyeTrackerSerialNumber;

        public override ComponentId ComponentId
        {
            get { return ComponentId.HawkMonitor; }
        }

        public override ScanningSteps ScanningStep
        {
            get { return ScanningSteps.PerformHawkMonitorAnalysis; }
        }

        public HawkMonitorAnalyser(string eyeTrackerSerialNumber)
        {
            _eyeTrackerSerialNumber = eyeTrackerSerialNumber;
        }

        protected override void RunAnalysis(System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(_eyeTrackerSerialNumber))
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "Can not perform analyse of hawk monitor that match empty serial number", null));
                    Passed = false;
                    return;
                }
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Message, string.Format("Look for hawk monitors that match eye tracker serial number {0}", _eyeTrackerSerialNumber), null));

                var serialNumber = SerialNumberConverter.SerialNumberFactory.CreateSerialNumber(_eyeTrackerSerialNumber);
                AppendLogLine("Expected EDID data bytes for hawk monitor: ");
                // D2 pads to two digits, so week 5 is logged as 05, which lines the expected
                // values up with the EDID bytes logged below.
                AppendLogLine(string.Format("HEX: {0} YEAR: {1} WEEK:{2}", serialNumber.GetHex(), serialNumber.Year.ToString("D2"), serialNumber.Week.ToString("D2")));

                // This analyser is passed as the reporter, so warnings about unreadable monitor
                // fields show up in this step's own progress.
                var monitorInformation = MonitorInfoReader.GetMonitorInformation(this, ScanningStep);

                // A null or empty list only warns and returns, leaving Passed unchanged and
                // skipping the Done report.
                if (monitorInformation == null || !monitorInformation.Any())
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Warning,"No monitors found.", null));
                    return;
                }

                var hawkMonitors = monitorInformation.Where(x => x.EdidDataInfo.IsHawkMonitor).ToList();

                if (!hawkMonitors.Any())
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "No Hawk monitors found even though integration type is external monitor.", null));
                    Passed = false;
                    return;
                }

                AppendLogLine(string.Format("Found {0} number of Hawk monitors", hawkMonitors.Count()));
                bool foundHawkMonitorMatchingSerialNumber = false;

                // The loop does not stop at a match, so every Hawk monitor is logged. Both strings
                // are trimmed before comparing, so surrounding whitespace on either side does not
                // block a match.
                foreach (MonitorInfo monitorInfo in hawkMonitors)
                {
                    string edidDataTrackerIdentifierBytes = monitorInfo.EdidDataInfo.GetEdidDataTrackerIdentifierBytesAsString();
                    AppendLogLine(string.Format("Hawk monitor with instance id {0}", monitorInfo.DeviceInstanceId));
                    AppendLogLine(string.Format("Hawk monitor EDID data tracker identifier bytes {0}", edidDataTrackerIdentifierBytes));
                    AppendLogLine(string.Empty);

                    if (edidDataTrackerIdentifierBytes.Trim() == serialNumber.GetHex().Trim())
                    {
                        foundHawkMonitorMatchingSerialNumber = true;
                    }
                }

                if (!foundHawkMonitorMatchingSerialNumber)
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "No hawk monitor with matching serial number bytes in EDID data found", null));
                    Passed = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from serial number parsing or the monitor read,
                // fails the step and returns before the Done report.
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, string.Format("Hawk monitor analysis could not be completed: {0}", ex.Message), null));
                Passed = false;
                return;
            }
            ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Done, "Result of Hawk monitor analysis finished", null));
        }
    }
}
