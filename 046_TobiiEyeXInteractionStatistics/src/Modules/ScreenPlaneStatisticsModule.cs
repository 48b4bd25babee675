/*
 * Reports the display configuration in two forms, as statistics records and as info log lines.
 * Each form has its own ThrottledInvoker built from the timer factory. Startup schedules the
 * statistics record after one minute and the log after five seconds, and each display settings
 * change schedules them again after thirty and five seconds. When they fire, both paths read the
 * same three sources as they are at that moment: display devices, screens and the tracked screen.
 * The change event is subscribed in the constructor, and disposal unsubscribes it, then stops and
 * disposes both invokers.
 */
using System;
using System.Linq;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class ScreenPlaneStatisticsModule : StatisticsModuleBase
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        /// <summary>
        /// Separate invokers let the record action and the log action each run on their own delay.
        /// </summary>
        private readonly ThrottledInvoker _statisticsRecordingInvoker;
        private readonly ThrottledInvoker _logRecordingInvoker;

        public ScreenPlaneStatisticsModule(IEyeTrackingScreenProvider eyeTrackingScreenProvider, ITimerFactory timerFactory)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _statisticsRecordingInvoker = new ThrottledInvoker(timerFactory);
            _logRecordingInvoker = new ThrottledInvoker(timerFactory);
            // Subscribed at construction rather than in OnStartup, so display changes schedule
            // work even before startup. The matching unsubscribe is in DisposeManagedResources.
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProviderOnDisplaySettingsChanged;
        }

        public override void OnStartup()
        {
            // Statistics wait a minute after startup and logs wait five seconds. The callbacks
            // read whatever configuration is current when they run.
            TriggerDelayedStatisticsRecording(TimeSpan.FromMinutes(1));
            TriggerDelayedLogRecording(TimeSpan.FromSeconds(5));
        }

        protected override void DisposeManagedResources()
        {
            // Unsubscribing first means no new trigger reaches an invoker while it is being
            // stopped and disposed.
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingScreenProviderOnDisplaySettingsChanged;
            _statisticsRecordingInvoker.TryStop();
            _statisticsRecordingInvoker.Dispose();
            _logRecordingInvoker.TryStop();
            _logRecordingInvoker.Dispose();
            base.DisposeManagedResources();
        }

        private void EyeTrackingScreenProviderOnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // After a change, statistics are recorded after 30 seconds instead of the one minute
            // used at startup.
            TriggerDelayedStatisticsRecording(TimeSpan.FromSeconds(30));
            TriggerDelayedLogRecording(TimeSpan.FromSeconds(5));
        }

        private void TriggerDelayedStatisticsRecording(TimeSpan delay)
        {
            _statisticsRecordingInvoker.Trigger(() => RecordScreenSetup(), delay);
        }

        private void TriggerDelayedLogRecording(TimeSpan delay)
        {
            _logRecordingInvoker.Trigger(() => LogScreenSetup(), delay);
        }

        private void RecordScreenSetup()
        {
            // Materialized to lists so each loop walks a fixed snapshot.
            var displayDevices = _eyeTrackingScreenProvider.Current.DisplayDevices.ToList();
            var screens = _eyeTrackingScreenProvider.Current.Screens.ToList();
            var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen();
            
            foreach (var displayDevice in displayDevices)
            {
                // One record per display device. Flags become fixed words
                // ("Removable"/"NonRemovable", "WMI" or empty), and changing the argument order
                // changes the record's layout under the same key.
                Record(StatisticsKeys.SettingsSystemDisplayInfo,
                    displayDevice.AdapterDeviceName,
                    displayDevice.DeviceInstanceId,
                    displayDevice.HardwareId,
                    displayDevice.IsRemovable ? "Removable" : "NonRemovable",
                    displayDevice.NativeResolution.Width,
                    displayDevice.NativeResolution.Height,
                    displayDevice.SizeHint.Width,
                    displayDevice.SizeHint.Height,
                    displayDevice.SupportsWmiBrightness ? "WMI" : "");
            }

            foreach (var screen in screens)
            {
                var bounds = screen.DeviceBounds;
                // One record per screen, in the order Screens yields them. The primary and
                // duplication flags are written as words.
                Record(StatisticsKeys.SettingsSystemScreenInfo,
                    screen.DeviceName,
                    screen.IsPrimaryScreen ? "Main" : "Secondary",
                    bounds.X,
                    bounds.Y,
                    bounds.Width,
                    bounds.Height,
                    screen.IsDuplicated ? "Duplicated" : "NotDuplicated");
            }

            var trackedBounds = trackedScreen.DeviceBounds;
            // One tracked-screen record per run. Unlike the per-screen record, the DPI values come
            // first and the device name third.
            Record(StatisticsKeys.SettingsSystemTrackedScreenInfo, 
                trackedScreen.MonitorDpi.X, 
                trackedScreen.MonitorDpi.Y, 
                trackedScreen.DeviceName, 
                trackedBounds.X, 
                trackedBounds.Y, 
                trackedBounds.Width, 
                trackedBounds.Height,
                trackedScreen.PhysicalDimensions.Width,
                trackedScreen.PhysicalDimensions.Height);
        }

        /// <summary>
        /// Mirrors RecordScreenSetup for the info log but leaves out hardware id, native
        /// resolution, size hint and the duplication flag. Booleans print as True or False here
        /// instead of fixed words.
        /// </summary>
        private void LogScreenSetup()
        {
            var displayDevices = _eyeTrackingScreenProvider.Current.DisplayDevices.ToList();
            var screens = _eyeTrackingScreenProvider.Current.Screens.ToList();
            var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen();

            foreach (var displayDevice in displayDevices)
            {
                this.LogInfo(string.Format("Display device adapter name {0}, Instance ID {1}, Removable: {2}, {3} WMI brightness", 
                    displayDevice.AdapterDeviceName,
                    displayDevice.DeviceInstanceId, 
                    displayDevice.IsRemovable, 
                    displayDevice.SupportsWmiBrightness ? "supports" : "does not support"));
            }

            foreach (var screen in screens)
            {
                var bounds = screen.DeviceBounds;
                this.LogInfo(string.Format("Screen device name {0}, Primary: {1} , ScreenBounds: {2}, {3}, {4}, {5}",
                    screen.DeviceName,
                    screen.IsPrimaryScreen,
                    bounds.X, 
                    bounds.Y, 
                    bounds.Width, 
                    bounds.Height));
            }

            var trackedBounds = trackedScreen.DeviceBounds;
            this.LogInfo(string.Format("Tracked screen device name {0}, MonitorDpi {1}:{2}, Screen bounds: {3},{4},{5},{6}, Physical dimensions {7},{8} ", 
                trackedScreen.DeviceName, 
                trackedScreen.MonitorDpi.X, 
                trackedScreen.MonitorDpi.Y, 
                trackedBounds.X, 
                trackedBounds.Y, 
                trackedBounds.Width, 
                trackedBounds.Height, 
                trackedScreen.PhysicalDimensions.Width,
                trackedScreen.PhysicalDimensions.Height));
        }
    }
}
