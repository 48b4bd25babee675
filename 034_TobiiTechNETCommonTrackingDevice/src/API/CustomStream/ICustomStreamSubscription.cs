/*
 * Generic stream subscription whose Data event carries a payload type T that the caller chooses.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream
{
    public interface ICustomStreamSubscription<T> : IStreamSubscription
    {
        event EventHandler<T> Data;
    }
}
