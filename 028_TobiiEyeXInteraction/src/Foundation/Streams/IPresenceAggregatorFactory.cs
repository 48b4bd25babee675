using System.Collections.Generic;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Creates presence aggregators over the providers of the given streams.
    /// </summary>
    public interface IPresenceAggregatorFactory
    {
        IPresenceAggregator Create(List<StreamType> streamTypes, AggregatedPresenceCallback callback);

        IPresenceAggregator Create(List<StreamType> streamTypes, HidStatusStreamSettings hidStatusStreamSettings, AggregatedPresenceCallback callback);
    }
}
