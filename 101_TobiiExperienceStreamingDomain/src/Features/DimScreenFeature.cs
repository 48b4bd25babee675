/*
 * Turns dim commands from a composite stream (built from user session, monitor display state,
 * presence, low-power presence, ambient light, HID input status, the display-required flag, last
 * input and a timer) into dim, undim and reset calls on a screen dimmer, and re-raises the
 * dimmer's brightness events. Start creates and starts the dimmer before it attaches the command
 * endpoint, and Stop detaches it before destroying the dimmer. Availability is tracked from
 * construction: when the stream becomes unavailable the screen is reset. The field holding the
 * last command is shared by every path, and it suppresses repeats and the first Reset or Dimmed.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Dim;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Streams.Windows.MonitorDisplayState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Domain.Features;

internal class DimScreenFeature : IDimFeature
{
    /// <summary>
    /// Replaced by UpdateSetting; the dimmer reads its fade durations and restore points from it
    /// when created.
    /// </summary>
    private DimFeatureSettings _settings;

    private readonly DimStreamComposite _dimStream;
    private readonly InboundEndpoint<DimCommand> _dimEndpoint;
    private readonly InboundEndpoint<Availability> _dimAvailabilityEndpoint;
    /// <summary>
    /// Null means no command since construction or since the last screens change; the first Reset
    /// or Dimmed after that is only recorded, never acted on.
    /// </summary>
    private DimCommand _lastDimCommand;
    
    private readonly IAvailabilityStream<LowPowerPresenceData> _lowPowerPresenceStream;

    private readonly IScreenDimmerFactory _screenDimmerFactory;
    /// <summary>
    /// Null before Start and after Stop, so code reached by availability changes must check it.
    /// </summary>
    private IScreenDimmer _screenDimmer;

    /// <summary>
    /// Owned here and passed into the composite stream, so UpdateSetting can push new HID settings
    /// into it.
    /// </summary>
    private readonly ISettingsStream<HidStatusStreamSettings> _hidStatusSettingsStream;

    /// <summary>
    /// Makes Start run once, and lets the screens-changed handler ignore events after Stop.
    /// </summary>
    private bool _started;

    public bool Available => _dimStream.Availability.Available;

    public event EventHandler<bool> AvailabilityChanged;

    public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;

    public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

    public DimScreenFeature
    (
        DimFeatureSettings settings,
        ILastInputProvider lastInputProvider,
        IStream<UserSessionData> userSession,
        IStream<MonitorDisplayStateData> monitorDisplayState,
        IAvailabilityStream<UserPresenceData> userPresenceStream,
        IAvailabilityStream<PresenceData> presenceStream,
        IAvailabilityStream<LowPowerPresenceData> lowPowerPresenceStream,
        IAvailabilityStream<AmbientLightLevelData> ambientLightLevel,
        IScreenDimmerFactory screenDimmerFactory,
        IDisplayRequiredFlag displayRequiredFlag,
        ITimerFactory timerFactory
    )
    {
        _settings = settings;
        _lowPowerPresenceStream = lowPowerPresenceStream;
        _screenDimmerFactory = screenDimmerFactory;

        _hidStatusSettingsStream = new SettingsStream<HidStatusStreamSettings>(settings.HidStatusStreamSettings);
        
        // Setup composite stream
        _dimStream = new DimStreamComposite(
            userSession,
            monitorDisplayState,
            userPresenceStream,
            presenceStream,
            lowPowerPresenceStream,
            ambientLightLevel,
            _hidStatusSettingsStream,
            displayRequiredFlag,
            lastInputProvider,
            timerFactory,
            settings.DimTimeOut,
            settings.DimTimeOut);

        // Setup endpoints
        _dimEndpoint = new InboundEndpoint<DimCommand>(new DirectInvocationExecutor(), Handle);
        // Only availability is attached here; the command endpoint is attached in Start, so
        // commands reach Handle only while started.
        _dimAvailabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAvailability);

        // Attach to publishers
        _dimStream.AvailabilityPublisher.Attach(_dimAvailabilityEndpoint);
    }

    /// <summary>
    /// Settings can arrive before Start; CreateScreenDimmer calls this again once a dimmer exists.
    /// </summary>
    private void UpdateScreenDimmerSettings(DimFeatureSettings settings)
    {
        if (_screenDimmer == null) return;

        // Undimming uses the fade-in duration and dimming uses the fade-out duration.
        _screenDimmer.FadeInDuration = settings.UndimAnimationDuration;
        _screenDimmer.FadeOutDuration = settings.DimAnimationDuration;
    }

    public async Task Start()
    {
        if (_started) return;
        _started = true;

        // The dimmer must exist before the endpoint is attached, because commands go straight to
        // it.
        await CreateScreenDimmer();
                
        await _dimStream.Publisher.Attach(_dimEndpoint);
    }

    public async Task Stop()
    {
        // Detaching first stops commands from arriving while the dimmer is being destroyed.
        _dimStream.Publisher.Detach(_dimEndpoint);
        
        await DestroyScreenDimmer();
        _started = false;
    }

    public async Task UpdateSetting(DimFeatureSettings settings)
    {
        // Compares and stores a new DimFeatureSettings built from the argument rather than the
        // argument itself.
        settings = new DimFeatureSettings(settings);
        
        // Any changes?
        if (_settings.Equals(settings))
            return;

        // Only on a change: fade durations first, then the stream's dim timeout, then the HID
        // settings.
        _settings = settings;
        UpdateScreenDimmerSettings(_settings);
        
        _dimStream.UpdateDimTimeout(_settings.DimTimeOut);
        
        await _hidStatusSettingsStream.Update(_settings.HidStatusStreamSettings);
    }

    private async Task Handle(DimCommand dimCommand)
    {
        this.LogDebug($"Dim Command: {dimCommand.Status}");

        await UpdateDimCommand(dimCommand);
    }

    private async Task HandleAvailability(Availability availability)
    {
        // Reads the stream's current availability rather than the value passed in.
        if(!_dimStream.Availability.Available)
        {
            // Goes through UpdateDimCommand, so nothing happens if the last command was already an
            // equal Reset.
            await UpdateDimCommand(new DimCommand(DimStatus.Reset));
        }

        AvailabilityChanged?.Invoke(this, availability.Available);
    }

    /// <summary>
    /// Trace: Reset then Dimmed then Undimmed gives Reset recorded silently, a dim, then an undim
    /// because the last status is Dimmed. Starting with Dimmed records it without dimming. An
    /// Undimmed right after a Reset does nothing but is still recorded.
    /// </summary>
    private async Task UpdateDimCommand(DimCommand command)
    {
        // do not allow dim stream to send multiple requests for the same action (to allow for toggling display back on if user wants to)
        if (command == _lastDimCommand)
            return;
            
        // Skip initial reset command (happens every startup)
        if (_lastDimCommand == null)
        {
            // A first Undimmed falls through: the last command is null, so its status is not Reset
            // and UnDimScreen runs.
            if (command.Status is DimStatus.Reset or DimStatus.Dimmed)
            {
                _lastDimCommand = command;
                return;
            }
        }

        switch (command.Status)
        {
            case DimStatus.Dimmed:
                // Failures while dimming are caught and logged inside AttemptDimScreen.
                AttemptDimScreen();
                break;

            case DimStatus.Undimmed:
                if(_lastDimCommand?.Status != DimStatus.Reset)
                    await UnDimScreen();
                break;

            case DimStatus.Reset:
            // Any unrecognised status resets the screens.
            default:
                await ResetDimScreen();
                break;
        }

        // Recorded only after the action returns; if UnDimScreen throws, the previous command
        // stays.
        _lastDimCommand = command;
    }

    private async Task CreateScreenDimmer()
    {
        _screenDimmer = _screenDimmerFactory.Create();
        UpdateScreenDimmerSettings(_settings);
        
        _screenDimmer.BrightnessChangeFinished += OnBrightnessChangeFinished;
        _screenDimmer.BrightnessScreenChangeFinished += OnBrightnessScreenChangeFinished;
        _screenDimmer.ScreensChanged += ScreenDimmerOnScreensChanged;
        
        // Uses the configured restore points; a restart after screens change passes empty
        // restoration data instead.
        await _screenDimmer.Start(_settings.BrightnessRestorePoints);
    }
    
    /// <summary>
    /// Restarts the dimmer and re-attaches the endpoint with the last command cleared, so the
    /// stream's next command is treated as a first one.
    /// </summary>
    private async Task ScreenDimmerOnScreensChanged(object sender, EventArgs args)
    {
        if (!_started)
            return;
        
        this.LogDebug("Screens changed, will re-initiate screen dimmer");
        await _screenDimmer.Stop();
        await _screenDimmer.Start(new BrightnessRestorationData());
        _dimStream.Publisher.Detach(_dimEndpoint);
        _lastDimCommand = null;
        await _dimStream.Publisher.Attach(_dimEndpoint);
    }

    private void OnBrightnessScreenChangeFinished(object sender, ScreenBrightnessChangeEventArgs e)
    {
            BrightnessScreenChangeFinished?.Invoke(this, e);
    }

    private void OnBrightnessChangeFinished(object sender, BrightnessChangeEventArgs e)
    {
        BrightnessChangeFinished?.Invoke(this, e);
    }

    /// <summary>
    /// Does nothing without a dimmer; handlers are removed after Stop and before Dispose.
    /// </summary>
    private async Task DestroyScreenDimmer()
    {
        if (_screenDimmer == null)
            return;
        
        await _screenDimmer.Stop();
        _screenDimmer.ScreensChanged -= ScreenDimmerOnScreensChanged;
        _screenDimmer.BrightnessChangeFinished -= OnBrightnessChangeFinished;
        _screenDimmer.BrightnessScreenChangeFinished -= OnBrightnessScreenChangeFinished;
        _screenDimmer.Dispose();
        _screenDimmer = null;
    }
    
    /// <summary>
    /// Catches every exception; Dim returning false means dimming was already under way.
    /// </summary>
    private async Task AttemptDimScreen()
    {
        
        try
        {
            if(await _screenDimmer.Dim())
                this.LogDebug("Screen(s) dimming initiated");
            else
                this.LogDebug("Screen(s) dimming already initiated");
        }
        catch (Exception e)
        {
            this.LogDebug("Try dim error: " + e.Message, e);
        }
    }

    /// <summary>
    /// Has no try/catch, so failures propagate to UpdateDimCommand.
    /// </summary>
    private async Task UnDimScreen()
    {
        this.LogInfo("Un-dimming screen(s)");

        if(await _screenDimmer.Undim())
            this.LogDebug("Screen(s) un-dimming initiated");
        else
            this.LogDebug("Screen(s) un-dimming already initiated");
    }

    private async Task ResetDimScreen()
    {
        // Availability can drop before Start or after Stop, when no dimmer exists.
        if (_screenDimmer is null)
            return;

        this.LogInfo("Resetting screen(s) initiated");
        await _screenDimmer.Reset();
        this.LogInfo("Reset screen(s) finished");
    }

    public void Dispose()
    {
        // Disposes the dimmer without stopping it and detaches the availability endpoint.
        _screenDimmer?.Dispose();
        _dimStream.AvailabilityPublisher.Detach(_dimAvailabilityEndpoint);
    }
}
