using System;
using System.IO;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    /// <summary>
    /// Writes the USB device tree and the driver installation log into the package, then looks for eye trackers
    /// among the connected USB devices; finding none fails the step.
    /// </summary>
    public class UsbDevicesAndDriversAnalyser : ComponentAnalyserBase, IUsbDevicesAndDriversAnalyser
    {
        private readonly IUsbHelper _usbHelper;

        public UsbDevicesAndDriversAnalyser()
            : this(new UsbHelper())
        {
        }

        public UsbDevicesAndDriversAnalyser(IUsbHelper usbHelper)
        {
            _usbHelper = usbHelper;
        }

        public override ComponentId ComponentId => ComponentId.Driver;

        public override ScanningSteps ScanningStep => ScanningSteps.FindTrackers;

        public string SetupApiLogFileLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "inf", "setupapi.dev.log");

        public bool IsAnyEyeTrackerConnected()
        {
            return _usbHelper.ConnectedEyeTrackersHardwareIds().Any();
        }

        protected override void RunAnalysis(CancellationToken cancellationToken)
        {
            if (!_usbHelper.GetUsbDevicesTree())
            {
                ReportProgress(new ProgressInfo(ScanningSteps.BuildUsbDeviceTree, ProgressInfoType.Warning, "Failed to build the USB device tree"));
            }
            Packager.Files.Add(SetupApiLogFileLocation);

            try
            {
                var hardwareIds = _usbHelper.ConnectedEyeTrackersHardwareIds();
                if (!hardwareIds.Any())
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "No eye tracker found among the connected USB devices"));
                    Passed = false;
                    return;
                }

                foreach (var hardwareId in hardwareIds)
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Message, $"Eye tracker found: {hardwareId}"));
                }
            }
            catch (Exception e)
            {
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "Failed to list the connected USB devices", e));
                Passed = false;
            }
        }
    }
}
