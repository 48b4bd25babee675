/*
 * Publishes DisplayAttentionData computed by a DisplayAttentionModel from head position, head
 * rotation and the tracked display id, along with an availability flag that is true only when all
 * three upstream streams are available. Upstream data flows only while someone listens. The first
 * outbound receiver triggers Start, which resets the model, subscribes to display-settings changes
 * and attaches the three inbound endpoints; when the last receiver detaches, Stop reverses that.
 * Each head sample updates the model and, when Update reports a change, sends the model's Data.
 * Display-id messages and display-settings events only refresh the model's screen list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    internal class DisplayAttentionStream : IAvailabilityStream<DisplayAttentionData>
    {
        public IPublisher<DisplayAttentionData> Publisher => _outbound;
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;
        /// <summary>
        /// Starts unavailable until HandleAvailability sees all three upstream streams available.
        /// </summary>
        public Availability Availability { get; private set; } = new Availability(false);

        public DisplayAttentionStream(IAvailabilityStream<HeadPositionData> headPositionProxyStream,
            IAvailabilityStream<HeadRotationData> headRotationProxyStream,
            IAvailabilityStream<DisplayId> displayIdStream,
            ITimerFactory timeFactory,
            IDirectionAlgorithmFactory directionAlgorithmFactory,
            IScreenManager screenManager,
            IExecutor executor,
            IExecutor availabilityExecutor)
        {
            _headPositionProxyStream = headPositionProxyStream;
            _headRotationProxyStream = headRotationProxyStream;
            _displayIdStream = displayIdStream;
            _screenManager = screenManager;
            // The model receives default settings together with the factory, so the algorithm
            // comes from those default settings.
            _model = new DisplayAttentionModel(new DisplayAttentionSettings(), timeFactory.TimeProvider,
                directionAlgorithmFactory);

            // All three data endpoints share one executor, while availability updates run on a
            // separate one.
            _headPositionDataEndpoint = new InboundEndpoint<HeadPositionData>(executor, HandleMessage);
            _headRotationDataEndpoint = new InboundEndpoint<HeadRotationData>(executor, HandleMessage);
            _displayIdEndpoint = new InboundEndpoint<DisplayId>(executor, HandleMessage);
            var availabilityEndpoint = new InboundEndpoint<Availability>(availabilityExecutor, HandleAvailability);

            _outbound = new OutboundEndpoint<DisplayAttentionData>(false);
            _outbound.OnFirstReceiverAttached += async (sender, args) => { await Start(); };
            _outbound.OnLastReceiverDetached += (sender, args) => { Stop(); };
            _outboundAvailability = new OutboundEndpoint<Availability>(false);
            // Both the first and every later receiver get the current availability right away
            // instead of waiting for the next change.
            _outboundAvailability.OnFirstReceiverAttached +=
                async (sender, receiver) => { await receiver.Send(Availability); };
            _outboundAvailability.OnSubsequentReceiverAttached +=
                async (sender, receiver) => { await receiver.Send(Availability); };

            // Availability is tracked from construction onward, independent of whether Start has
            // attached the data endpoints.
            _headRotationProxyStream.AvailabilityPublisher.Attach(availabilityEndpoint);
            _headPositionProxyStream.AvailabilityPublisher.Attach(availabilityEndpoint);
            _displayIdStream.AvailabilityPublisher.Attach(availabilityEndpoint);
        }

        private async Task HandleAvailability(Availability arg)
        {
            // The message itself is ignored; the flag is recomputed from all three streams'
            // current state, so a change in any one re-evaluates the combination.
            var isAvailable = _headRotationProxyStream.Availability.Available &&
                              _headPositionProxyStream.Availability.Available && _displayIdStream.Availability.Available;
            // A value is sent only when it changes, so repeated notifications of the same state
            // produce no output.
            if (isAvailable != Availability.Available)
            {
                Availability = new Availability(isAvailable);
                await _outboundAvailability.Send(Availability);
            }
        }

        private async Task HandleMessage(HeadPositionData arg)
        {
            _model.AddHeadPosition(arg);
            await Evaluate();
        }

        private async Task HandleMessage(HeadRotationData arg)
        {
            _model.AddHeadRotation(arg);
            await Evaluate();
        }

        private Task HandleMessage(DisplayId arg)
        {
            // The id is stored first because UpdateScreens reads it from this field.
            _trackedScreenId = arg;
            UpdateScreens();
            return Task.CompletedTask;
        }

        private async Task Start()
        {
            this.LogDebug("Starting display attention stream");
            // The model is reset before any endpoint is attached, so each run starts from the
            // reset state before new samples arrive.
            _model.Reset();
            _screenManager.DisplaySettingsChanged += ScreenManagerOnDisplaySettingsChanged;
            await _headRotationProxyStream.Publisher.Attach(_headRotationDataEndpoint);
            await _headPositionProxyStream.Publisher.Attach(_headPositionDataEndpoint);
            await _displayIdStream.Publisher.Attach(_displayIdEndpoint);
        }

        private void Stop()
        {
            this.LogDebug("Stopping aggregated presence stream");
            _headRotationProxyStream.Publisher.Detach(_headRotationDataEndpoint);
            _headPositionProxyStream.Publisher.Detach(_headPositionDataEndpoint);
            _displayIdStream.Publisher.Detach(_displayIdEndpoint);
            _screenManager.DisplaySettingsChanged -= ScreenManagerOnDisplaySettingsChanged;
            _model.Reset();
        }

        private async Task Evaluate()
        {
            // Data is sent only when Update returns true; unchanged results produce no message.
            if (_model.Update())
            {
                await _outbound.Send(_model.Data);
                this.LogDebug($"Attention changed to {_model.Data}");
            }
        }

        private void ScreenManagerOnDisplaySettingsChanged(object sender, ScreenAndDisplayConfigurationEventArgs e)
        {
            UpdateScreens();
        }

        private void UpdateScreens()
        {
            this.LogDebug("Updating screens for changed display settings");
            var screens = _screenManager.Current.Screens;
            var trackedDisplayId = _trackedScreenId;
            // The property pattern matches both a null id and one whose IsValid is false. In that
            // case the model gets an empty screen list and a null id, and the error is logged only
            // when screens exist.
            if (trackedDisplayId is not {IsValid: true})
            {
                if (screens.Count > 0)
                {
                    this.LogError("Tracked screen could not be found among enumerated screens");
                }
                this.LogDebug("No screens available on the system");
                _model.SetScreens(Array.Empty<ScreenInformation>(), null);
                return;
            }

            // Hands the model an array copy of the current screen collection together with the
            // valid tracked id.
            _model.SetScreens(screens.ToArray(), trackedDisplayId);
        }

        /// <summary>
        /// Null until the first DisplayId message arrives, so UpdateScreens clears the screens if
        /// it runs before then.
        /// </summary>
        private DisplayId _trackedScreenId;

        private readonly OutboundEndpoint<DisplayAttentionData> _outbound;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly InboundEndpoint<HeadPositionData> _headPositionDataEndpoint;
        private readonly InboundEndpoint<HeadRotationData> _headRotationDataEndpoint;
        private readonly InboundEndpoint<DisplayId> _displayIdEndpoint;
        private readonly DisplayAttentionModel _model;
        private readonly IAvailabilityStream<HeadPositionData> _headPositionProxyStream;
        private readonly IAvailabilityStream<HeadRotationData> _headRotationProxyStream;
        private readonly IAvailabilityStream<DisplayId> _displayIdStream;
        private readonly IScreenManager _screenManager;

    }
}
