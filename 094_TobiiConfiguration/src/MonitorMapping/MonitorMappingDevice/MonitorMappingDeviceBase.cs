/*
 * Abstract base for one mapping session between an eye tracker and a physical monitor. The creator
 * sets the properties, then the expected order is: Start creates a fresh cancellation source and
 * clears the mapping; LoadData fetches tracker data and any stored mapping;
 * InitScreenPlaneSetupViewModel prepares the view model; and a subclass's FinalizeMapping builds
 * _monitorMapping. WriteDisplaySetupToTracker then sends a display id built from that mapping to
 * the tracker. Stop cancels the token used while loading, and Dispose releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Logging;
using Tobii.Configuration.MonitorMapping.ViewModels;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.API;


namespace Tobii.Configuration.MonitorMapping.MonitorMappingDevice
{
    public abstract class MonitorMappingDeviceBase : DisposableBase
    {
        /// <summary>
        /// Created by Start and cancelled by Stop. Disposed when Start replaces it and when the
        /// object is disposed. LoadData dereferences it, so Start must run first.
        /// </summary>
        protected CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Cleared by Start, then set by LoadData from storage (possibly to null) or by a
        /// subclass's FinalizeMapping. WriteDisplaySetupToTracker reads its instance id and
        /// rotation.
        /// </summary>
        protected EyeTrackerToMonitorMapping _monitorMapping;

        protected readonly IEyeTrackerDataLoader _loadEyeTrackerDataHelper;
        protected readonly IDisplaySetupStorage _displaySetupResultStore;
        protected readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        protected readonly IEdidDataInfoReader _edidDataInfoReader;
        protected readonly IVirtualScreen _virtualScreen;
        protected readonly IDisplayUtilsNativeMethods _nativeMethods;
        protected readonly IStatisticsRecorder _statisticsRecorder;

        /// <summary>
        /// Builds _monitorMapping for the monitor. The camera argument matters only to variants
        /// that offer camera selection.
        /// </summary>
        public abstract bool FinalizeMapping(ICamera selectedCamera);

        public CachedEyeTrackerData CachedEyeTrackerData { get; internal set; }
        public ScreenPlaneSetupViewModel ScreenPlaneSetupViewModel { get; internal set;}
        public EyeTrackerUrl EyeTrackerUrl { get; internal set; }
        public string PhysicalMonitorInstanceId { get; internal set; }

        public MonitorMappingDeviceBase(IEyeTrackerDataLoader loadEyeTrackerDataHelper,
            IDisplaySetupStorage displaySetupResultStore,
            ITemporaryDeviceAccessor temporaryDeviceAccessor,
            IEdidDataInfoReader edidDataInfoReader,
            IVirtualScreen virtualScreen,
            IDisplayUtilsNativeMethods nativeMethods,
            IStatisticsRecorder statisticsRecorder)
        {
            _loadEyeTrackerDataHelper = loadEyeTrackerDataHelper;
            _displaySetupResultStore = displaySetupResultStore;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _edidDataInfoReader = edidDataInfoReader;
            _virtualScreen = virtualScreen;
            _nativeMethods = nativeMethods;
            _statisticsRecorder = statisticsRecorder;
        }

        public void Stop()
        {
            // Only signals cancellation. With false, every registered callback runs even if one
            // throws.
            _cancellationTokenSource?.Cancel(false);
        }

        public virtual void Start()
        {
            // The previous source is disposed before being replaced, so a restart never reuses a
            // cancelled token.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            _monitorMapping = null;
        }

        public async Task<bool> LoadData()
        {
            try
            {
                // The token reaches only the tracker data load; the storage lookup below gets
                // none, which is why cancellation is checked again after both awaits.
                CachedEyeTrackerData = await _loadEyeTrackerDataHelper.LoadEyeTrackerData(EyeTrackerUrl, _cancellationTokenSource.Token);
                _monitorMapping = await _displaySetupResultStore.TryGetDisplaySetupForEyeTrackerAndMonitor(EyeTrackerUrl, PhysicalMonitorInstanceId);
            }
            catch (TaskCanceledException)
            {
                this.LogInfo("Load eye tracker data task was cancelled before even started");
                return false;
            }

            // A Stop that arrives after both loads have finished still makes LoadData report
            // false.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            return true;
        }

        public virtual bool WriteDisplaySetupToTracker()
        {
            EdidDataInfo edidDataInfo = _edidDataInfoReader.ReadEdidDataInfo(PhysicalMonitorInstanceId);
            // With no EDID data for the monitor, the identifier part of the display id is an empty
            // string.
            string monitorIdentifierBase64EncodedString = edidDataInfo == null ? string.Empty : edidDataInfo.GetMonitorIdentifierBase64EncodedString();
            // The rotation enum is written as its integer value in decimal. For example, a value
            // of 2 becomes "2". The last argument is the fixed string "1.0".
            DisplayId displayId = new DisplayId(
            _monitorMapping.MonitorInstanceId,
            monitorIdentifierBase64EncodedString,
            ((int)_monitorMapping.Rotation).ToString("D"),
            "1.0");
            // Success means exactly ResultCode.OK, and the statistic is recorded only in that
            // case.
            var retVal = _temporaryDeviceAccessor.Devices.Device.SetDisplayId(displayId) == ResultCode.OK;
            if (retVal)
            {
                _statisticsRecorder.Record("display.setup.displayid", displayId.DisplayIdString);
            }
            return retVal;
        }

        public virtual bool InitScreenPlaneSetupViewModel()
        {
            // Each flag is true when the virtual screen has a neighbouring display on that side of
            // this monitor.
            ScreenPlaneSetupViewModel.HasNextDisplay = _virtualScreen.GetNextDisplayDevice(PhysicalMonitorInstanceId) != null;
            ScreenPlaneSetupViewModel.HasPreviousDisplay = _virtualScreen.GetPreviousDisplayDevice(PhysicalMonitorInstanceId) != null;
            ScreenPlaneSetupViewModel.DuplicatedMonitorSelectViewModel.LoadDisplayDevice(PhysicalMonitorInstanceId);

            // When the cached model name maps to no display model, a fallback is chosen from the
            // view model's LineIsOnSide setting.
            var displayModel = EyeTrackerSpecification.EyeTrackerModelToDisplayForModelName(this.CachedEyeTrackerData.ModelName) ?? EyeTrackerSpecification.EyeTrackerModelToDisplayFallback(ScreenPlaneSetupViewModel.LineIsOnSide);
            ScreenPlaneSetupViewModel.DisplayedEyeTrackerModel = displayModel;

            return true;
        }

        /// <summary>
        /// Checks whether the selected monitor has the recommended aspect ratio.
        /// </summary>
        public bool CheckResolution()
        {
            if (this._virtualScreen.MonitorHasRecommendedAspectRatio(PhysicalMonitorInstanceId))
            {
                return true;
            }
            else
            {
                // The invariant culture keeps this log text the same on every machine locale.
                this.LogInfo(String.Format(System.Globalization.CultureInfo.InvariantCulture, "MonitorMappingViewModel: Monitor {0} doesn't have recommendedAspectRatio.", PhysicalMonitorInstanceId));
                return false;
            }
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            // Only managed cleanup applies here. Clearing the field makes a later Stop a no-op
            // through the null check.
            if (isDisposingManagedResources)
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }
    }
}
