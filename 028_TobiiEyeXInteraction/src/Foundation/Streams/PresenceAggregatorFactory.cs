/*
 * Builds presence aggregators from a list of stream types, turning each type into its stream-based
 * provider. The second overload also appends a HID input provider configured from the given
 * settings. Stream-based providers share the stream manager, while the HID provider gets the
 * last-input provider and timer factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal class PresenceAggregatorFactory : IPresenceAggregatorFactory
    {
        private readonly IStreamManager _streamManager;
        private readonly ILastInputProvider _lastInputProvider;
        private readonly ITimerFactory _timerFactory;

        public PresenceAggregatorFactory(IStreamManager streamManager, ILastInputProvider lastInputProvider, ITimerFactory timerFactory)
        {
            _streamManager = streamManager;
            _lastInputProvider = lastInputProvider;
            _timerFactory = timerFactory;
        }

        public IPresenceAggregator Create(List<StreamType> streamTypes, AggregatedPresenceCallback callback)
        {
            // ToList runs the mapping at once, so an unsupported stream type throws here rather
            // than later.
            return new PresenceAggregator(streamTypes.Select(CreateStreamBasedPresenceProvider).ToList(), callback);
        }

        public IPresenceAggregator Create(List<StreamType> streamTypes, HidStatusStreamSettings hidStatusStreamSettings, AggregatedPresenceCallback callback)
        {
            var presenceProviders = streamTypes.Select(CreateStreamBasedPresenceProvider).ToList();
            // The HID provider goes last, and it is the one the aggregator's IsUserActive and
            // error-mode reporting rely on.
            presenceProviders.Add(new HidPresenceProvider(hidStatusStreamSettings, _lastInputProvider, _timerFactory));
            return new PresenceAggregator(presenceProviders, callback);
        }

        private IPresenceProvider CreateStreamBasedPresenceProvider(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.UserPresence:
                    return new UserPresenceProvider(_streamManager);

                case StreamType.Presence:
                    return new PresenceProvider(_streamManager);

                case StreamType.AmbientLightLevel:
                    return new AmbientLightLevelProvider(_streamManager);

                default:
                    // Only UserPresence, Presence and AmbientLightLevel map to providers; any
                    // other type throws.
                    throw new ArgumentOutOfRangeException(nameof(streamType), streamType, null);
            }
        }
    }
}
