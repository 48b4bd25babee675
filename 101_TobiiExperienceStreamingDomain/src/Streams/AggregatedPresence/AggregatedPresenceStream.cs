/*
 * Merges presence reports from a generic presence stream and from HID input into one
 * AggregatedPresenceData stream, and lets ambient light suppress the generic presence input.
 * Inputs are attached only while the outbound stream has a receiver: the first receiver triggers
 * Start and the last detach triggers Stop. Each handler stores its latest message in a
 * lock-guarded dictionary keyed by provider type, then recomputes the aggregate. Availability
 * mirrors that of the presence stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence
{
    internal class AggregatedPresenceStream : IAvailabilityStream<AggregatedPresenceData>
    {
        public IPublisher<AggregatedPresenceData> Publisher => _outbound;

        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        public Availability Availability { get; private set; } = new Availability(false);

        public AggregatedPresenceStream(IAvailabilityStream<IGenericPresenceData> presence, IStream<HidData> hid, IAvailabilityStream<AmbientLightLevelData> ambientLightLevel,
            IExecutor executor, IExecutor ambientLightLevelExecutor, IExecutor availabilityExecutor)
        {
            _presence = presence;
            _hid = hid;
            _ambientLightLevel = ambientLightLevel;
            _presenceEndpoint = new InboundEndpoint<IGenericPresenceData>(executor, HandleMessage);
            _ambientLightLevelEndpoint = new InboundEndpoint<AmbientLightLevelData>(ambientLightLevelExecutor, HandleMessage);
            _hidEndpoint = new InboundEndpoint<HidData>(executor, HandleMessage);
            _availabilityEndpoint = new InboundEndpoint<Availability>(availabilityExecutor, HandleAvailability);

            _outbound = new OutboundEndpoint<AggregatedPresenceData>(false);
            // This ties input subscriptions to demand, so no input is attached while nobody
            // listens to the outbound stream.
            _outbound.OnFirstReceiverAttached += async (x, y) => await Start();
            _outbound.OnLastReceiverDetached += (x, y) => Stop();

            _outboundAvailability = new OutboundEndpoint<Availability>(false);
            // Every availability receiver, first or later, is sent the current Availability when
            // it attaches, so late subscribers do not wait for the next change.
            _outboundAvailability.OnFirstReceiverAttached += async (x, y) => await y.Send(Availability);
            _outboundAvailability.OnSubsequentReceiverAttached += async (x, y) => await y.Send(Availability);

            // Publishes the initial availability, then subscribes to later availability changes of
            // the presence stream. This runs asynchronously from the constructor.
            SetupAvailability();
        }

        private async Task SetupAvailability()
        {
            await SetAvailability();
            await _presence.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        /// <summary>
        /// Only the presence stream's availability counts; HID and ambient light do not affect it.
        /// When it differs from the stored value, a new Availability is built from its Available
        /// flag and sent to the availability receivers.
        /// </summary>
        private async Task SetAvailability()
        {
            if (_presence.Availability == Availability)
            {
                return; // no change
            }

            Availability = new Availability(_presence.Availability.Available);
            await _outboundAvailability.Send(Availability);
        }

        private async Task HandleAvailability(Availability availability)
        {
            await SetAvailability();
        }

        /// <summary>
        /// Resets the too-low mode, the last ambient reading and the stored presence before
        /// attaching. A restart therefore begins with no provider known, and the dictionary exists
        /// before any handler can run.
        /// </summary>
        private async Task Start()
        {
            this.LogDebug("Starting aggregated presence stream");
            _ambientLightLevelTooLowMode = false;
            _lastAmbientLightLevelData = null;
            _currentPresence = new Dictionary<PresenceProviderType, IGenericPresenceData>();
            await _presence.Publisher.Attach(_presenceEndpoint);
            await _hid.Publisher.Attach(_hidEndpoint);
            await _ambientLightLevel.Publisher.Attach(_ambientLightLevelEndpoint);
        }

        private void Stop()
        {
            this.LogDebug("Stopping aggregated presence stream");
            _presence.Publisher.Detach(_presenceEndpoint);
            _hid.Publisher.Detach(_hidEndpoint);
            _ambientLightLevel.Publisher.Detach(_ambientLightLevelEndpoint);
        }

        /// <summary>
        /// While the latest ambient reading is TooLow, presence messages are dropped. Otherwise the
        /// message replaces the stored Presence entry and the aggregate is recomputed.
        /// </summary>
        private async Task HandleMessage(IGenericPresenceData genericPresenceData)
        {
            this.LogDebug($"Generic presence: {genericPresenceData.GenericStatus}");
            if (_lastAmbientLightLevelData?.Status == AmbientLightLevelStatus.TooLow)
            {
                return;
            }
            lock (_presenceLock)
            {
                _currentPresence[PresenceProviderType.Presence] = genericPresenceData;
            }
            await ProcessPresenceMessage();
        }

        /// <summary>
        /// Ambient light never suppresses HID messages; each one replaces the stored Hid entry
        /// before the aggregate is recomputed.
        /// </summary>
        private async Task HandleMessage(HidData hidData)
        {
            this.LogDebug($"Hid presence: {hidData.Status}");
            lock (_presenceLock)
            {
                _currentPresence[PresenceProviderType.Hid] = hidData;
            }
            await ProcessPresenceMessage();
        }

        /// <summary>
        /// Runs on its own executor. A TooLow reading detaches the presence input, drops every
        /// stored entry except Hid and recomputes, so the output reflects HID alone, or Unknown if
        /// HID has not reported. A later Good reading clears the mode and reattaches presence.
        /// Readings that are neither TooLow nor Good only update the stored reading, so presence
        /// stays detached until Good arrives.
        /// </summary>
        private async Task HandleMessage(AmbientLightLevelData ambientLightLevelData)
        {
            this.LogDebug($"Ambient light level: {ambientLightLevelData.Status}");
            _lastAmbientLightLevelData = ambientLightLevelData;

            if (_lastAmbientLightLevelData.Status == AmbientLightLevelStatus.TooLow)
            {
                // Fake unknown state
                _presence.Publisher.Detach(_presenceEndpoint);
                lock (_presenceLock)
                {
                    foreach (PresenceProviderType presence in _currentPresence.Keys.Where(key => key != PresenceProviderType.Hid).ToList())
                    {
                        _currentPresence.Remove(presence);
                    }
                }
                _ambientLightLevelTooLowMode = true;
                await ProcessPresenceMessage();
            }
            else if (_ambientLightLevelTooLowMode && _lastAmbientLightLevelData.Status == AmbientLightLevelStatus.Good)
            {
                _ambientLightLevelTooLowMode = false;
                await _presence.Publisher.Attach(_presenceEndpoint);
            }
        }

        /// <summary>
        /// Present wins over Away. If any stored provider is Present, the result is Present and
        /// lists the Present providers; otherwise Away with the Away providers; otherwise Unknown
        /// with no providers. Example: Presence Away and Hid Present gives Present with {Hid}; both
        /// Away gives Away with {Presence, Hid}; an empty dictionary gives Unknown.
        /// </summary>
        private async Task ProcessPresenceMessage()
        {
            var outData = new AggregatedPresenceData
            {
                Providers = new HashSet<PresenceProviderType>()
            };

            lock (_presenceLock)
            {
                this.LogDebug("AggregatedPresence current status:");
                foreach (IGenericPresenceData presenceProvider in _currentPresence.Values)
                {
                    this.LogDebug($"{presenceProvider.GetType().Name}, {presenceProvider.GenericStatus}");
                }
                bool anyPresent = _currentPresence.Values.Any(value =>
                    value.GenericStatus == GenericStatus.Present
                );

                bool anyAway = _currentPresence.Values.Any(value =>
                    value.GenericStatus == GenericStatus.Away
                );

                if (anyPresent)
                {
                    outData.GenericStatus = GenericStatus.Present;
                    foreach (var presenceProvider in _currentPresence.Where(presenceProvider =>
                        presenceProvider.Value.GenericStatus == GenericStatus.Present))
                    {
                        outData.Providers.Add(presenceProvider.Key);
                    }
                }
                else if (anyAway)
                {
                    outData.GenericStatus = GenericStatus.Away;
                    foreach (var presenceProvider in _currentPresence.Where(presenceProvider =>
                        presenceProvider.Value.GenericStatus == GenericStatus.Away))
                    {
                        outData.Providers.Add(presenceProvider.Key);
                    }
                }
                else
                {
                    outData.GenericStatus = GenericStatus.Unknown;
                }
            }

            // The aggregate is still computed while the stream is unavailable, but it is not sent.
            if (!Availability.Available)
            {
                return;
            }

            await _outbound.Send(outData);
        }

        private readonly OutboundEndpoint<AggregatedPresenceData> _outbound;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly IAvailabilityStream<IGenericPresenceData> _presence;
        private readonly IStream<HidData> _hid;
        private readonly IAvailabilityStream<AmbientLightLevelData> _ambientLightLevel;
        private readonly InboundEndpoint<IGenericPresenceData> _presenceEndpoint;
        private readonly InboundEndpoint<AmbientLightLevelData> _ambientLightLevelEndpoint;
        private readonly InboundEndpoint<HidData> _hidEndpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        /// <summary>
        /// Holds at most one latest message per provider type. It is replaced with an empty
        /// dictionary on each Start and guarded by _presenceLock, because handlers run on different
        /// executors.
        /// </summary>
        private Dictionary<PresenceProviderType, IGenericPresenceData> _currentPresence;
        private readonly object _presenceLock = new object();
        private AmbientLightLevelData _lastAmbientLightLevelData;
        /// <summary>
        /// Set when a TooLow reading detached the presence input, so that only then does a Good
        /// reading reattach it.
        /// </summary>
        private bool _ambientLightLevelTooLowMode;
    }
}
