/*
 * Builds the presence-to-dim pipeline and exposes the resulting DimStream as its own stream. Raw
 * presence, user presence and low-power presence are merged by a presence proxy. That proxy is
 * combined with HID input activity and ambient light level into an aggregated presence stream.
 * DimStream then reads the aggregated stream together with user session, monitor display state and
 * ambient light. Publishers and availability are forwarded unchanged, and timeout changes are
 * passed through to DimStream.
 */
using System;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Streams.Windows.MonitorDisplayState;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Availability = Tobii.Experience.Streaming.Domain.Streams.Availability;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Domain.Streams.Dim
{
    internal sealed class DimStreamComposite : IAvailabilityStream<DimCommand>
    {
        /// <summary>
        /// All three public members forward to this instance, so receivers attach directly to
        /// DimStream's endpoints and availability.
        /// </summary>
        private readonly DimStream _dimStream;
        private readonly ISettingsStream<HidStatusStreamSettings> _hidStatusSettingsStream;

        public IPublisher<DimCommand> Publisher => _dimStream.Publisher;
        
        public Availability Availability => _dimStream.Availability;

        public IPublisher<Availability> AvailabilityPublisher => _dimStream.AvailabilityPublisher;

        public DimStreamComposite(IStream<UserSessionData> userSession,
                                  IStream<MonitorDisplayStateData> monitorDisplayState,
                                  IAvailabilityStream<UserPresenceData> userPresenceStream,
                                  IAvailabilityStream<PresenceData> presenceStream,
                                  IAvailabilityStream<LowPowerPresenceData> lowPowerPresenceStream,
                                  IAvailabilityStream<AmbientLightLevelData> ambientLightLevel,
                                  ISettingsStream<HidStatusStreamSettings> hidSettings,
                                  IDisplayRequiredFlag displayRequiredFlag,
                                  ILastInputProvider lastInputProvider,
                                  ITimerFactory timerFactory,
                                  TimeSpan dimTimeout,
                                  TimeSpan pollingDuration)
        {
            _hidStatusSettingsStream = hidSettings;

            // HID input activity is built from the HID settings stream and the last-input
            // provider, using timers from the same factory that DimStream gets.
            var hidStream = new HidStream(hidSettings, lastInputProvider, timerFactory);

            // Presence, user presence and low-power presence are combined here before aggregation,
            // each executor argument being its own DirectInvocationExecutor instance.
            var presenceProxyStreamWithLowPower = new PresenceProxyStreamWithLowPower(presenceStream, userPresenceStream, lowPowerPresenceStream, new DirectInvocationExecutor(), new DirectInvocationExecutor());
            // The ambient light stream feeds both this aggregator and DimStream, because
            // DimStream's own rules also check for TooLow light.
            var aggregatedPresenceStream = new AggregatedPresenceStream(
                                                                presenceProxyStreamWithLowPower,
                                                                hidStream,
                                                                ambientLightLevel,
                                                                new DirectInvocationExecutor(),
                                                                new DirectInvocationExecutor(),
                                                                new DirectInvocationExecutor());
            
            // dimTimeout and pollingDuration are only passed on here; the dim decision and its
            // timing are handled inside DimStream.
            _dimStream = new DimStream(userSession, 
                                       monitorDisplayState,
                                       ambientLightLevel, 
                                       aggregatedPresenceStream,
                                       displayRequiredFlag,
                                       timerFactory,
                                       dimTimeout,
                                       pollingDuration);
        }

        /// <summary>
        /// Forwards to DimStream, where the new timeout applies the next time a dim is scheduled.
        /// </summary>
        public void UpdateDimTimeout(TimeSpan dimTimeout)
        {
            _dimStream.UpdateDimTimeout(dimTimeout);
        }
    }
}
