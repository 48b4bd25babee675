/*
 * Base of the stream subscriptions: it reports its StreamType and is disposable.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    public interface IStreamSubscription : IDisposable
    {
        StreamType StreamType { get; }
    }
}
