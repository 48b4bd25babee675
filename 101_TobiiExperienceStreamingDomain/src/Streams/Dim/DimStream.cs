/*
 * Turns user session, monitor display state, ambient light level and aggregated presence into dim
 * commands. Each input handler caches its latest value and calls Update, which picks Reset,
 * Undimmed or Dimmed. A Dimmed result is not sent at once; it is scheduled on a throttled timer
 * after the dim timeout. Once dimming runs, the display-required flag decides the command and is
 * then polled, so a set flag keeps the command Undimmed. Availability follows only the aggregated
 * presence availability. Input streams are attached when the first command receiver attaches, and
 * detached, with all cached state cleared, when the last one leaves.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Streams.Windows.MonitorDisplayState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Domain.Streams.Dim
{
internal sealed class DimStream : IAvailabilityStream<DimCommand>, IDisposable
{
    /// <summary>
    /// Holds the pending Dim or PollDisplayFlag call. Update reads IsRunning as a sign that a dim
    /// cycle is already under way, and Reset is called whenever the result is not Dimmed.
    /// </summary>
    private readonly ThrottledInvoker _throttledInvoker;

    private readonly OutboundEndpoint<DimCommand> _outbound;
    private readonly OutboundEndpoint<Availability> _outboundAvailability;
    private readonly InboundEndpoint<Availability> _aggregatedPresenceAvailabilityEndpoint;
    private readonly IAvailabilityStream<AggregatedPresence.AggregatedPresenceData> _aggregatedPresence;
    private readonly IDisplayRequiredFlag _displayRequiredFlag;

    /// <summary>
    /// Last command sent. It is null until the first send and again after the last receiver
    /// detaches, so the next command is not suppressed as a repeat.
    /// </summary>
    private DimCommand _dimCommand;
    private Availability _availability;
    private TimeSpan _dimTimeout;
    private readonly TimeSpan _pollingDuration;
    private Availability _aggregatedPresenceAvailability;

    private UserSessionData _userSessionData;
    private MonitorDisplayStateData _monitorDisplayStateData;
    private AmbientLightLevelData _ambientLightLevelData;
    private AggregatedPresence.AggregatedPresenceData _aggregatedPresenceData;

    /// <summary>
    /// Returns without sending when the command compares equal to the current one under
    /// DimCommand's ==, so repeated Update calls with an unchanged result do not re-publish.
    /// </summary>
    private async Task SetDimCommand(DimCommand command)
    {
        if (_dimCommand == command)
            return;

        _dimCommand = command;
        await _outbound.Send(_dimCommand);
    }

    /// <summary>
    /// Reports unavailable until the aggregated presence availability has been received once.
    /// </summary>
    public Availability Availability => _availability ?? new Availability(false);

    /// <summary>
    /// Compares only the Available flag; the first call always sends because nothing is cached yet.
    /// </summary>
    private async Task SetAvailability(Availability availability)
    {
        if (_availability != null && availability.Available == _availability.Available)
            return;
        
        _availability = availability;
        await _outboundAvailability.Send(_availability);
    }
    
    public IPublisher<DimCommand> Publisher => _outbound;
    public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

    /// <summary>
    /// The inbound endpoints are created once here and reused across every attach and detach cycle
    /// of command receivers.
    /// </summary>
    public DimStream(IStream<UserSessionData> userSession,
                     IStream<MonitorDisplayStateData> monitorDisplayState,
                     IStream<AmbientLightLevelData> ambientLightLevel,
                     IAvailabilityStream<AggregatedPresence.AggregatedPresenceData> aggregatedPresence,
                     IDisplayRequiredFlag displayRequiredFlag,
                     ITimerFactory timerFactory,
                     TimeSpan dimTimeout,
                     TimeSpan pollingDuration)
    {
        _dimTimeout = dimTimeout;
        _pollingDuration = pollingDuration;
        _throttledInvoker = new ThrottledInvoker(timerFactory);
        _displayRequiredFlag = displayRequiredFlag;
        _aggregatedPresence = aggregatedPresence;
        
        _aggregatedPresenceAvailabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAggregatedPresenceAvailability);
        var userSessionEndpoint = new InboundEndpoint<UserSessionData>(new DirectInvocationExecutor(), HandleMessage);
        InboundEndpoint<MonitorDisplayStateData> monitorDisplayStateEndpoint = new(new DirectInvocationExecutor(), HandleMessage);
        InboundEndpoint<AmbientLightLevelData> ambientLightLevelEndpoint = new(new DirectInvocationExecutor(), HandleMessage);
        InboundEndpoint<AggregatedPresence.AggregatedPresenceData> aggregatedPresenceEndpoint = new(new DirectInvocationExecutor(), HandleMessage);

        _outbound = new OutboundEndpoint<DimCommand>(true);
        // When availability is already known, Update runs before the inputs attach. All cached
        // inputs are null at that point, so the receiver at once gets Undimmed, or Reset when
        // unavailable.
        _outbound.OnFirstReceiverAttached += async (_, _) =>
        {
            if (_availability != null)
                await Update();

            await userSession.Publisher.Attach(userSessionEndpoint);
            await monitorDisplayState.Publisher.Attach(monitorDisplayStateEndpoint);
            await ambientLightLevel.Publisher.Attach(ambientLightLevelEndpoint);
            await _aggregatedPresence.Publisher.Attach(aggregatedPresenceEndpoint);
        };

        // Detaches the inputs and clears the timer and every cached value, so a later first
        // receiver starts from an empty state instead of stale session, display or presence data.
        _outbound.OnLastReceiverDetached += (_, _) =>
        {
            userSession.Publisher.Detach(userSessionEndpoint);
            monitorDisplayState.Publisher.Detach(monitorDisplayStateEndpoint);
            ambientLightLevel.Publisher.Detach(ambientLightLevelEndpoint);
            _aggregatedPresence.Publisher.Detach(aggregatedPresenceEndpoint);

            _throttledInvoker.Reset();
            _dimCommand = null;
            _ambientLightLevelData = null;
            _aggregatedPresenceData = null;
            _userSessionData = null;
            _monitorDisplayStateData = null;
        };
        
        _outboundAvailability = new OutboundEndpoint<Availability>(true);
        // Only the first availability receiver is sent the cached value here, and only once some
        // availability has arrived.
        _outboundAvailability.OnFirstReceiverAttached += async (_, receiver) =>
        {
            if (_availability != null)
                await _outboundAvailability.Send(_availability);
        };
        
        // Availability is watched from construction until Dispose, independent of command
        // receivers, so Availability stays current while no one listens for commands.
        _aggregatedPresence.AvailabilityPublisher.Attach(_aggregatedPresenceAvailabilityEndpoint);
    }

    /// <summary>
    /// Only the stored value changes; it takes effect the next time a Dim call is scheduled.
    /// </summary>
    public void UpdateDimTimeout(TimeSpan dimTimeout)
    {
        _dimTimeout = dimTimeout;
    }

    /// <summary>
    /// Central decision step, run after every input change. When unavailable, it sends Reset and
    /// resets the timer. A non-Dimmed result is sent right away and also resets the timer. A Dimmed
    /// result is delayed: if the timer is idle, Dim is scheduled after _dimTimeout; if it is
    /// running, an earlier Dimmed result already started the cycle and nothing changes. Example:
    /// presence turns Away with a 30 s timeout, and Dim runs 30 s later unless a non-Dimmed result
    /// resets the timer first.
    /// </summary>
    private async Task Update()
    {
        if (_availability == null || !_availability.Available)
        {
            _throttledInvoker.Reset();
            await SetDimCommand(new DimCommand(DimStatus.Reset));
            return;
        }

        var status = CalculateStatusBasedOnStreams();
        if (status == DimStatus.Dimmed)
        {
            if (_throttledInvoker.IsRunning)
            {
                return;
            }
            
            _throttledInvoker.Trigger(() => Dim(), _dimTimeout);
        }
        else
        {
            _throttledInvoker.Reset();
            await SetDimCommand(new DimCommand(status));
        }
    }

    /// <summary>
    /// Runs when the dim timeout expires. The display-required flag has the final word, so a set
    /// flag sends Undimmed instead of Dimmed. Polling then starts every _pollingDuration to follow
    /// later flag changes.
    /// </summary>
    private async Task Dim()
    {
        var status = CalculateStatusBasedOnDisplayFlag();
        await SetDimCommand(new DimCommand(status));
        _throttledInvoker.Trigger(() => PollDisplayFlag(), _pollingDuration);
    }
    
    /// <summary>
    /// Compares the flag with the last sent status. If the flag is cleared while the command is
    /// Undimmed, a fresh Dim is scheduled after the full dim timeout and polling pauses until it
    /// runs. If the flag changes the other way, the new status is sent. In both that case and the
    /// unchanged case, polling is scheduled again.
    /// </summary>
    private async Task PollDisplayFlag()
    {
        var status = CalculateStatusBasedOnDisplayFlag();
        if (status != _dimCommand.Status)
        {
            if (status == DimStatus.Dimmed)
            {
                _throttledInvoker.Trigger(() => Dim(),  _dimTimeout);
                return;
            }
            
            await SetDimCommand(new DimCommand(status));
        }

        _throttledInvoker.Trigger(() => PollDisplayFlag(), _pollingDuration);
    }

    private DimStatus CalculateStatusBasedOnDisplayFlag()
    {
        return _displayRequiredFlag.IsSet ? DimStatus.Undimmed : DimStatus.Dimmed;
    }

    /// <summary>
    /// Checks in priority order. Reset applies when the monitor is off, or on with an inactive
    /// session (&amp;&amp; binds tighter than ||). Undimmed applies next when presence is Present
    /// or light is TooLow. Dimmed applies when presence is Away. Otherwise the result is Undimmed,
    /// which covers Unknown and missing data. Example: monitor On, session active, presence Away
    /// and normal light gives Dimmed; the same with TooLow light gives Undimmed.
    /// </summary>
    private DimStatus CalculateStatusBasedOnStreams()
    {
        if (_monitorDisplayStateData?.Status == MonitorDisplayState.Off
         || _monitorDisplayStateData?.Status == MonitorDisplayState.On && _userSessionData?.Status == UsersSessionStatus.Inactive)
            return DimStatus.Reset;

        if (_aggregatedPresenceData?.GenericStatus == AggregatedPresence.GenericStatus.Present
         || _ambientLightLevelData?.Status == AmbientLightLevelStatus.TooLow)
            return DimStatus.Undimmed;

        if (_aggregatedPresenceData?.GenericStatus == AggregatedPresence.GenericStatus.Away)
            return DimStatus.Dimmed;
        
        return DimStatus.Undimmed;
    }

    /// <summary>
    /// Copies the flag into a new Availability. When unavailable, it drops the cached presence, so
    /// a stale Away cannot start a dim once availability returns. Update runs only with command
    /// receivers attached, so no timer starts while no one listens.
    /// </summary>
    private async Task HandleAggregatedPresenceAvailability(Availability availability)
    {
        this.LogDebug($"Aggregated presence availability: {availability.Available}");
        
        _aggregatedPresenceAvailability = new Availability(availability.Available);
        if (availability.Available == false)
            _aggregatedPresenceData = null;
        
        await SetAvailability(_aggregatedPresenceAvailability);
        
        if (_outbound.HasAttachedReceivers)
            await Update();
    }
    
    /// <summary>
    /// Each input handler caches the newest value and re-evaluates. An input that has never sent
    /// keeps its field null, which the status rules treat as no information.
    /// </summary>
    private async Task HandleMessage(AggregatedPresence.AggregatedPresenceData aggregatedPresenceData)
    {
        this.LogDebug($"Aggregated presence status: {aggregatedPresenceData.GenericStatus}");
        
        _aggregatedPresenceData = aggregatedPresenceData;
        await Update();
    }

    private async Task HandleMessage(UserSessionData userSessionData)
    {
        this.LogDebug($"User session status: {userSessionData.Status}");
        
        _userSessionData = userSessionData;
        await Update();
    }

    private async Task HandleMessage(MonitorDisplayStateData monitorDisplayStateData)
    {
        this.LogDebug($"Monitor display state status: {monitorDisplayStateData.Status}");
        
        _monitorDisplayStateData = monitorDisplayStateData;
        await Update();
    }

    private async Task HandleMessage(AmbientLightLevelData ambientLightLevelData)
    {
        this.LogDebug($"Ambient light level status: {ambientLightLevelData.Status}");
        
        _ambientLightLevelData = ambientLightLevelData;
        await Update();
    }

    /// <summary>
    /// Detaches the availability watch set up in the constructor and disposes the timer; the input
    /// endpoints are detached only when the last command receiver leaves.
    /// </summary>
    public void Dispose()
    {
        _aggregatedPresence?.AvailabilityPublisher?.Detach(_aggregatedPresenceAvailabilityEndpoint);
        _throttledInvoker?.Dispose();
    }
}
}
