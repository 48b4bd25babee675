/*
 * Turns aggregated presence, user session state and snooze changes into a stream of blur and
 * unblur decisions. Inputs are subscribed only between the first outbound receiver attaching
 * (Start) and the last one detaching (Stop), but upstream availability is followed from
 * construction on. Every input handler ends in Update. Update unblurs at once for an inactive
 * session or for detected presence. Otherwise it arms a delayed check that blurs after
 * BlurTimeout, unless a snooze is active or the display-required flag is set. SendStatus drops any
 * value equal to the last one sent, so receivers see only changes.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Snooze;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.Experience.Streaming.Domain.Streams.Blur
{
    #region ClassDeclaration
    internal sealed class BlurStream : IAvailabilityStream<BlurData>
    #endregion
    {
        #region Fields
        private readonly IOutboundEndpoint<BlurData> _outboundEndpoint;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;

        private readonly IAvailabilityStream<AggregatedPresenceData> _aggregatedPresenceStream;
        private readonly InboundEndpoint<AggregatedPresenceData> _aggregatedPresenceEndpoint;
        private readonly IStream<UserSessionData> _userSessionStream;
        private readonly IHidAndFaceSnoozePredicate _hidSnoozePredicate;
        /// <summary>
        /// Holds the latest presence sample, and stays at default until the first sample arrives
        /// after Start.
        /// </summary>
        private AggregatedPresenceData _aggregatedPresenceData;
        private readonly InboundEndpoint<UserSessionData> _userSessionEndpoint;
        /// <summary>
        /// Null until a session message arrives; Update treats null as an active session.
        /// </summary>
        private UserSessionData _userSessionData;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        private readonly ThrottledInvoker _throttledInvoker;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;

        /// <summary>
        /// Holds the last status sent, which SendStatus compares against to suppress repeats.
        /// </summary>
        private BlurData _currentBlurData;

        /// <summary>
        /// Set only by settings messages; it is read for BlurTimeout and its snooze part is handed
        /// to the predicate.
        /// </summary>
        private BlurStreamSettings _settings;
        #endregion
        #region Properties
        public IPublisher<BlurData> Publisher => _outboundEndpoint;
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        /// <summary>
        /// Starts as unavailable and is replaced only when upstream availability differs from it.
        /// </summary>
        public Availability Availability { get; private set; } = new Availability(false);
        #endregion
        #region Constructors
        public BlurStream(IAvailabilityStream<AggregatedPresenceData> aggregatedPresenceStream, IStream<UserSessionData> userSessionStream, ISettingsStream<BlurStreamSettings> settingsStream, ITimerFactory timerFactory, IHidAndFaceSnoozePredicate hidSnoozePredicate, IDisplayRequiredFlag displayRequiredFlag)
        {
            _throttledInvoker = new ThrottledInvoker(timerFactory);
            _displayRequiredFlag = displayRequiredFlag;

            _hidSnoozePredicate = hidSnoozePredicate;
            
            _aggregatedPresenceStream = aggregatedPresenceStream;
            _aggregatedPresenceEndpoint = new InboundEndpoint<AggregatedPresenceData>(new DirectInvocationExecutor(), Handle);

            _userSessionStream = userSessionStream;
            _userSessionEndpoint = new InboundEndpoint<UserSessionData>(new DirectInvocationExecutor(), Handle);

            _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAvailability);

            _outboundEndpoint = new OutboundEndpoint<BlurData>(enableCache: true);
            // Inputs are attached lazily: the first receiver starts the stream and the last one to
            // leave stops it.
            _outboundEndpoint.OnFirstReceiverAttached += async (sender, args) =>
            {
                await Start();
            };
            _outboundEndpoint.OnLastReceiverDetached += (sender, args) =>
            {
                Stop();
            };
            _outboundAvailability = new OutboundEndpoint<Availability>(enableCache: true);
            // A new first availability receiver gets the current value right away, which is
            // unavailable before any upstream change.
            _outboundAvailability.OnFirstReceiverAttached += async (sender, args) =>
            {
                if (Availability != null)
                {
                    await _outboundAvailability.Send(Availability);
                }
            };

            var messageEndpoint = new InboundEndpoint<BlurStreamSettings>(new DirectInvocationExecutor(), HandleMessage);
            settingsStream.Publisher.Attach(messageEndpoint);

            // Availability is tracked from construction on, independent of Start and Stop.
            _aggregatedPresenceStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }
        #endregion
        #region Private Methods
        private async Task Start()
        {
            // Clearing the cached inputs and setting Unknown means the first real decision after a
            // restart always differs from the current value, so it is sent.
            _aggregatedPresenceData = default;
            _userSessionData = default;
            _currentBlurData = new BlurData(BlurStatus.Unknown, BlurStateChangedReason.Unknown);
            
            _hidSnoozePredicate.SnoozedChanged += PredicateOnSnoozedChanged;

            await _aggregatedPresenceStream.Publisher.Attach(_aggregatedPresenceEndpoint);
            await _userSessionStream.Publisher.Attach(_userSessionEndpoint);
        }

        private void Stop()
        {
            _aggregatedPresenceStream.Publisher.Detach(_aggregatedPresenceEndpoint);
            _userSessionStream.Publisher.Detach(_userSessionEndpoint);
            _hidSnoozePredicate.SnoozedChanged -= PredicateOnSnoozedChanged;

            // Resetting the invoker as Update does means a blur scheduled while receivers were
            // attached is not left pending after Stop.
            _throttledInvoker.Reset();
        }

        private async Task Handle(AggregatedPresenceData aggregatedPresenceData)
        {
            // The predicate processes the sample before Update runs, so the IsSnoozed value read
            // there already reflects this sample.
            await _hidSnoozePredicate.Process(aggregatedPresenceData);

            _aggregatedPresenceData = aggregatedPresenceData;
            await Update();
        }

        private async Task Handle(UserSessionData userSessionData)
        {
            _userSessionData = userSessionData;
            await Update();
        }

        private async Task HandleAvailability(Availability availability)
        {
            // The incoming value is not used; instead, the upstream stream's current Availability
            // is compared with this stream's own with ==.
            if (_aggregatedPresenceStream.Availability == Availability)
            {
                return;
            }

            // A new Availability is built from the upstream Available flag rather than reusing the
            // upstream object.
            Availability = new Availability(_aggregatedPresenceStream.Availability.Available);
            await _outboundAvailability.Send(Availability);
        }

        private async Task Update()
        {
            // No session message yet counts as an active session, so decisions can start from
            // presence alone.
            var userSessionData = _userSessionData ?? new UserSessionData {Status = UsersSessionStatus.Active};

            // Priority order: an inactive session wins, then presence, then a possible blur; while
            // snoozed and absent, nothing is sent.
            if(userSessionData.Status != UsersSessionStatus.Active)
            {
                _throttledInvoker.Reset();
                await SendStatus(new BlurData(BlurStatus.UnBlurred, BlurStateChangedReason.SessionEnded));
            }
            else if(_aggregatedPresenceData.GenericStatus == GenericStatus.Present)
            {
                // Presence cancels any pending blur. The reason is HidInput when the Hid provider
                // contributed, otherwise DetectedPresence.
                _throttledInvoker.Reset();
                if (_aggregatedPresenceData.Providers.Contains(PresenceProviderType.Hid))
                {
                    await SendStatus(new BlurData(BlurStatus.UnBlurred, BlurStateChangedReason.HidInput));
                }
                else
                {
                    await SendStatus(new BlurData(BlurStatus.UnBlurred, BlurStateChangedReason.DetectedPresence));
                }
            }
            else if(!_hidSnoozePredicate.IsSnoozed)
            {
                // While a check is already armed, later absent samples do not restart it, so the
                // timeout counts from the first absent sample. With the default 2.5 s, absence at
                // t=0 blurs at t=2.5 s.
                if (_throttledInvoker.IsRunning)
                {
                    return;
                }

                _throttledInvoker.Trigger(() => UpdateBlurredState(), _settings.BlurTimeout, TriggerMethod.Delay);
            }
        }

        private async Task UpdateBlurredState()
        {
            // While the display-required flag is set, the check rearms for another full
            // BlurTimeout, blurring at 5 s or later instead of 2.5 s. It blurs only once a check
            // finds the flag clear.
            if (_displayRequiredFlag.IsSet)
            {
                _throttledInvoker.Trigger(() => UpdateBlurredState(), _settings.BlurTimeout, TriggerMethod.Delay);
            }
            else
            {
                await SendStatus(new BlurData(BlurStatus.Blurred, BlurStateChangedReason.DetectedAbsence));
            }
        }

        private async Task PredicateOnSnoozedChanged(object sender, bool snoozed)
        {
            // When a snooze starts, UnBlurred/HidInput is forced and any pending blur is dropped.
            // When it ends, Update re-runs on the cached inputs to pick the current state.
            if(snoozed)
            {
                this.LogDebug("Snooze started");
                _throttledInvoker.Reset();
                await SendStatus(new BlurData(BlurStatus.UnBlurred, BlurStateChangedReason.HidInput));
            }
            else
            {
                this.LogDebug("Snooze ended");
                await Update();
            }
        }

        private async Task SendStatus(BlurData blurData)
        {
            // Because BlurData compares by value, a run of identical decisions, such as many
            // UnBlurred/DetectedPresence samples in a row, sends nothing after the first.
            if (blurData.Equals(_currentBlurData))
            {
                return;
            }

            _currentBlurData = blurData;
            await _outboundEndpoint.Send(_currentBlurData);
        }

        private async Task HandleMessage(BlurStreamSettings settings)
        {
            // The timeout is read from _settings each time a check is armed, so a new value
            // applies from the next arming on.
            _settings = settings;
            _hidSnoozePredicate.UpdateSettings(_settings.Snooze);

            await Task.CompletedTask;
        }
        #endregion
    }
}
