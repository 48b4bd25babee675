/*
 * Reports the display layout, both as statistics records and as log lines, a delay after startup
 * and again after any change to the tracked display settings. Two separate throttled invokers
 * schedule the two outputs, so statistics and logging keep independent delays. RecordScreenSetup
 * and LogScreenSetup read the same provider data: every display device, every screen and the
 * tracked screen. Dispose removes the event subscription and stops and disposes both invokers.
 */
using System;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Statistics;

public class ScreenPlaneStatisticsModule : StatisticsModuleBase
{
    private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
    private readonly ThrottledInvoker _statisticsRecordingInvoker;
    private readonly ThrottledInvoker _logRecordingInvoker;

    public ScreenPlaneStatisticsModule(
                                        IEyeTrackingScreenProvider eyeTrackingScreenProvider,
                                        ITimerFactory timerFactory)
    {
        _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        _statisticsRecordingInvoker = new ThrottledInvoker(timerFactory);
        _logRecordingInvoker = new ThrottledInvoker(timerFactory);
            

        // Subscribing here rather than in OnStartup means a display change before startup already
        // schedules recordings.
        _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProviderOnDisplaySettingsChanged;
    }

    public override void OnStartup()
    {
        // At startup statistics wait one minute and the log five seconds; after a settings change
        // the statistics delay drops to thirty seconds.
        TriggerDelayedStatisticsRecording(TimeSpan.FromMinutes(1));
        TriggerDelayedLogRecording(TimeSpan.FromSeconds(5));
    }

    protected override void DisposeManagedResources()
    {
        // Unsubscribing first stops new triggers from arriving while the invokers are stopped and
        // disposed.
        _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingScreenProviderOnDisplaySettingsChanged;

        _statisticsRecordingInvoker.TryStop();
        _statisticsRecordingInvoker.Dispose();

        _logRecordingInvoker.TryStop();
        _logRecordingInvoker.Dispose();

        base.DisposeManagedResources();
    }

    private void EyeTrackingScreenProviderOnDisplaySettingsChanged(object sender, EventArgs e)
    {
        TriggerDelayedStatisticsRecording(TimeSpan.FromSeconds(30));
        TriggerDelayedLogRecording(TimeSpan.FromSeconds(5));
    }

    private void TriggerDelayedStatisticsRecording(TimeSpan delay)
    {
        // Each call hands the recording to the statistics invoker with the given delay and
        // TriggerMethod.Delay; how repeated triggers combine is decided by the invoker.
        _statisticsRecordingInvoker.Trigger(() => RecordScreenSetup(),  delay, TriggerMethod.Delay);
    }

    private void TriggerDelayedLogRecording(TimeSpan delay)
    {
        _logRecordingInvoker.Trigger(() => LogScreenSetup(), delay, TriggerMethod.Delay);
    }

    /// <summary>
    /// Emits one settings.system.display.info record per display device, one
    /// settings.system.screen.info record per screen and one settings.system.trackedscreen.info
    /// record.
    /// </summary>
    private void RecordScreenSetup()
    {
        // The collections are copied to lists before iterating, so each loop walks a fixed
        // snapshot.
        var displayDevices = _eyeTrackingScreenProvider.Current.DisplayDevices.ToList();
        var screens = _eyeTrackingScreenProvider.Current.Screens.ToList();
        var eyeTrackingScreenInfo = _eyeTrackingScreenProvider.TrackedScreen();

        foreach (var displayDevice in displayDevices)
        {
            // Booleans become words such as Removable or NonRemovable, and a device without WMI
            // brightness support gets an empty string in the last field.
            Record("settings.system.display.info", 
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

            // Each screen record carries the name, Main or Secondary, the device bounds and
            // whether the screen is duplicated.
            Record("settings.system.screen.info",
                screen.DeviceName,
                screen.IsPrimaryScreen ? "Main" : "Secondary",
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Height,
                screen.IsDuplicated ? "Duplicated" : "NotDuplicated");
        }

        var trackedScreenBounds = eyeTrackingScreenInfo.DeviceBounds;
        // Physical width and height are appended only when they were measured; guessed dimensions
        // leave a seven-field record with DPI, name and bounds.
        if (!eyeTrackingScreenInfo.PhysicalDimensionsGuesstimated)
        {
            Record("settings.system.trackedscreen.info",
                eyeTrackingScreenInfo.MonitorDpi.X,
                eyeTrackingScreenInfo.MonitorDpi.Y,
                eyeTrackingScreenInfo.DeviceName,
                trackedScreenBounds.X,
                trackedScreenBounds.Y,
                trackedScreenBounds.Width,
                trackedScreenBounds.Height,
                eyeTrackingScreenInfo.PhysicalDimensions.Width,
                eyeTrackingScreenInfo.PhysicalDimensions.Height);
        }
        else
        {
            Record("settings.system.trackedscreen.info",
                eyeTrackingScreenInfo.MonitorDpi.X,
                eyeTrackingScreenInfo.MonitorDpi.Y,
                eyeTrackingScreenInfo.DeviceName,
                trackedScreenBounds.X,
                trackedScreenBounds.Y,
                trackedScreenBounds.Width,
                trackedScreenBounds.Height);
        }
    }
    
    /// <summary>
    /// Writes the same data to the log instead of the recorder, with fewer device fields and with
    /// physical dimensions always included, even when guessed.
    /// </summary>
    private void LogScreenSetup()
    {
        var displayDevices = _eyeTrackingScreenProvider.Current.DisplayDevices.ToList();
        var screens = _eyeTrackingScreenProvider.Current.Screens.ToList();
        var eyeTrackingScreenInfo = _eyeTrackingScreenProvider.TrackedScreen();

        foreach (var displayDevice in displayDevices)
        {
            this.LogInfo($"Display device adapter name {displayDevice.AdapterDeviceName}, Instance ID {displayDevice.DeviceInstanceId}, Removable: {displayDevice.IsRemovable}, {(displayDevice.SupportsWmiBrightness ? "supports" : "does not support")} WMI brightness");
        }

        foreach (var screen in screens)
        {
            var bounds = screen.DeviceBounds;

            this.LogInfo($"Screen device name {screen.DeviceName}, Primary: {screen.IsPrimaryScreen} , ScreenBounds: {bounds.X}, {bounds.Y}, {bounds.Width}, {bounds.Height}");
        }

        var trackedScreenBounds = eyeTrackingScreenInfo.DeviceBounds;
        this.LogInfo($"Tracked screen device name {eyeTrackingScreenInfo.DeviceName}, MonitorDpi {eyeTrackingScreenInfo.MonitorDpi.X}:{eyeTrackingScreenInfo.MonitorDpi.Y}, Screen bounds: {trackedScreenBounds.X},{trackedScreenBounds.Y},{trackedScreenBounds.Width},{trackedScreenBounds.Height}, Physical dimensions {eyeTrackingScreenInfo.PhysicalDimensions.Width},{eyeTrackingScreenInfo.PhysicalDimensions.Height} ");
    }
}
