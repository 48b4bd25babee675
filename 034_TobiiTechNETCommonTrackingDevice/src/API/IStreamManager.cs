/*
 * Entry point for device streams. Subscribe returns a subscription for one StreamType; the invoker
 * and settings are optional and default to null. GetCapability reports availability, and
 * StreamsSubscribed maps each stream type to an int.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IStreamManager : IDisposable
    {
        IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null);
        IStreamCapability GetCapability(StreamType streamType);
        Dictionary<StreamType, int> StreamsSubscribed();
    }
}
