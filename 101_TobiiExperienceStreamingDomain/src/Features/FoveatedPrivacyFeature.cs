/*
 * Defines settings for a foveated privacy overlay and a feature that feeds gaze samples to that
 * overlay while the tracked display is the primary screen. The display id stream and
 * display-settings changes update the tracked display, raise availability and restart the overlay
 * when the feature is started. A restart always dismisses the current overlay and creates a new
 * one only on the primary screen. The gaze endpoint is attached only while an overlay should run,
 * and the overlay is created lazily and sized to the tracked screen's bounds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Experience.Streaming.Domain.Features;

public class FoveatedPrivacyFeatureSettings : IEquatable<FoveatedPrivacyFeatureSettings>
{
    /// <summary>
    /// Defaults: lens scale 3.5 to 7.0 and shift threshold 0.1.
    /// </summary>
    internal (float Min, float Max) LensScaleRange { get; set; } = (3.5f, 7.0f);
    internal float LensShiftThreshold { get; set; } = 0.1f;
    internal bool UseMousePosition { get; set; }

    public FoveatedPrivacyFeatureSettings() { }

    public FoveatedPrivacyFeatureSettings(FoveatedPrivacyFeatureSettings fromSettings)
    {
        LensScaleRange = fromSettings.LensScaleRange;
        LensShiftThreshold = fromSettings.LensShiftThreshold;
        UseMousePosition = fromSettings.UseMousePosition;
    }

    public bool Equals(FoveatedPrivacyFeatureSettings other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        // Floats match within 0.001, so a Min of 3.5 equals 3.5005 but not 3.502.
        return Math.Abs(LensScaleRange.Min - other.LensScaleRange.Min) < 0.001 &&
               Math.Abs(LensScaleRange.Max - other.LensScaleRange.Max) < 0.001 &&
               Math.Abs(LensShiftThreshold - other.LensShiftThreshold) < 0.001 &&
               UseMousePosition == other.UseMousePosition;
    }
    
    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // Requires the exact same runtime type, so a subclass instance never equals a base
        // instance.
        if (obj.GetType() != GetType())
            return false;

        return Equals((FoveatedPrivacyFeatureSettings)obj);
    }

    public override int GetHashCode()
    {
        return (LensScaleRange, LensShiftThreshold, UseMousePosition).GetHashCode();
    }
}

internal class FoveatedPrivacyFeature : IFoveatedPrivacyFeature
{
    private FoveatedPrivacyFeatureSettings _settings;
    private readonly IAvailabilityStream<GazeData> _gazeDataStream;
    private readonly IAvailabilityStream<DisplayId> _displayIdStream;
    private readonly IScreenManager _screenManager;
    private readonly IFoveatedScreenFactory _foveatedScreenFactory;
    
    private readonly InboundEndpoint<GazeData> _gazeDataEndpoint;
    private readonly InboundEndpoint<DisplayId> _displayIdEndpoint;
    private readonly InboundEndpoint<Availability> _availabilityEndpoint;
    
    private IFoveatedScreen _screen;
    /// <summary>
    /// Null until the first DisplayId arrives; availability and screen bounds depend on it.
    /// </summary>
    private DisplayId _trackedScreenId;
    /// <summary>
    /// Changed only by the public Start and Stop; Restart checks it so display changes never start
    /// a stopped feature.
    /// </summary>
    private bool _featureIsStarted;

    public event EventHandler<bool> AvailabilityChanged;
    
    /// <summary>
    /// All three must hold: gaze available, a display id known, and that display primary.
    /// </summary>
    public bool Available => _gazeDataStream.Availability.Available && _trackedScreenId is not null && IsPrimaryScreen(_trackedScreenId);

    public FoveatedPrivacyFeature(FoveatedPrivacyFeatureSettings settings, IAvailabilityStream<GazeData> gazeDataStream, 
        IAvailabilityStream<DisplayId> displayIdStream, IScreenManager screenManager, IFoveatedScreenFactory foveatedScreenFactory)
    {
        _settings = settings;
        _gazeDataStream = gazeDataStream;
        _displayIdStream = displayIdStream;
        _screenManager = screenManager;
        _foveatedScreenFactory = foveatedScreenFactory;

        _gazeDataEndpoint = new InboundEndpoint<GazeData>(new DirectInvocationExecutor(), Handle);
        _displayIdEndpoint = new InboundEndpoint<DisplayId>(new DirectInvocationExecutor(), Handle);
        _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAvailability);
        
        gazeDataStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        _displayIdStream.Publisher.Attach(_displayIdEndpoint);
        _screenManager.DisplaySettingsChanged += ScreenManager_DisplaySettingsChanged;
    }

    private void ScreenManager_DisplaySettingsChanged(object sender, ScreenAndDisplayConfigurationEventArgs e)
    {
        this.LogDebug("Updating screens for changed display settings");
        AvailabilityChanged?.Invoke(this, Available);
        // Availability is raised before the restart, using the new display configuration.
        Restart();
    }

    private Task HandleAvailability(Availability availability)
    {
        // Raises the combined Available value, not just gaze availability.
        AvailabilityChanged?.Invoke(this, Available);
        return Task.CompletedTask;
    }

    private Task Handle(GazeData gazeData)
    {
        // Gaze samples are dropped while no overlay exists.
        _screen?.UpdateGaze(gazeData);
        return Task.CompletedTask;
    }

    private async Task Handle(DisplayId displayId)
    {
        _trackedScreenId = displayId;
        AvailabilityChanged?.Invoke(this, Available);
        await Restart();
    }

    private void UpdateScreens()
    {
        // Bounds can only be set once a display id is known.
        if (_trackedScreenId is null)
            return;

        var screens = _screenManager.Current.Screens;
        
        // An invalid id logs an error only when screens exist, then always returns without setting
        // bounds.
        if (_trackedScreenId is not {IsValid: true})
        {
            if(screens.Count > 0)
                this.LogError("Tracked screen could not be found among enumerated screens");

            this.LogDebug("No screens available on the system");
            return;
        }
        
        if (_screen is not null)
        {
            // Finds the screen whose display device instance id matches the tracked monitor,
            // ignoring case.
            var diuScreen = screens.FirstOrDefault(x =>
                x.DisplayDevices.Any(d => d.DeviceInstanceId.Equals(_trackedScreenId.MonitorInstanceId, StringComparison.OrdinalIgnoreCase)));
           
            _screen.SetBounds(diuScreen.GetDiuScreenBounds());
        }
    }

    private bool IsPrimaryScreen(DisplayId displayId)
    {
        if (!displayId.IsValid)
        {
            return false;
        }
        // True only when a screen both contains the monitor and is marked primary.
        return _screenManager.Current.Screens
            .Any(x => x.DisplayDevices
                .Any(d => d.DeviceInstanceId.Equals(displayId.MonitorInstanceId, 
                    StringComparison.OrdinalIgnoreCase)) && x.IsPrimaryScreen);
    }

    /// <summary>
    /// When started, moving to a non-primary display leaves the overlay dismissed and gaze
    /// detached.
    /// </summary>
    private async Task Restart()
    {
        if (_featureIsStarted)
        {
            DoStop();
            if (IsPrimaryScreen(_trackedScreenId))
            {
                await DoStart();
            }
        }
    }

    /// <summary>
    /// Has no equality check; an existing overlay is updated now, otherwise the settings apply at
    /// the next DoStart.
    /// </summary>
    public Task UpdateSettings(FoveatedPrivacyFeatureSettings settings)
    {
        _settings = settings;
        _screen?.UpdateSettings(_settings.LensScaleRange, _settings.LensShiftThreshold, _settings.UseMousePosition);
        
        return Task.CompletedTask;
    }

    public async Task Start()
    {
        // Starts without checking the primary screen; the flag is set only after DoStart
        // completes.
        await DoStart();
        _featureIsStarted = true;
    }

    private async Task DoStart()
    {
        await _gazeDataStream.Publisher.Attach(_gazeDataEndpoint);
        // A second DoStart still attaches the gaze endpoint but keeps the existing overlay.
        if (_screen is null)
        {
            _screen = _foveatedScreenFactory.Create();
            _screen.UpdateSettings(_settings.LensScaleRange, _settings.LensShiftThreshold, _settings.UseMousePosition);
            UpdateScreens();
        }
    }

    public Task Stop()
    {
        DoStop();
        _featureIsStarted = false;
        return Task.CompletedTask;
    }
    
    private void DoStop()
    {
        _gazeDataStream.Publisher.Detach(_gazeDataEndpoint);
        if (_screen is not null)
        {
            _screen.Dismiss();
        }
        // Cleared so the next DoStart builds a fresh overlay with current settings and bounds.
        _screen = null;
    }

    /// <summary>
    /// Removes the display id, availability and display-settings subscriptions made in the
    /// constructor.
    /// </summary>
    public void Dispose()
    {
        _displayIdStream.Publisher.Detach(_displayIdEndpoint); 
        _gazeDataStream.AvailabilityPublisher.Detach(_availabilityEndpoint);
        _screenManager.DisplaySettingsChanged -= ScreenManager_DisplaySettingsChanged;
    }
}
