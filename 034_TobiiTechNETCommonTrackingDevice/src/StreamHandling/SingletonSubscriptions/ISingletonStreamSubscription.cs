/*
 * Internal singleton stream with a Data event; TData must be a reference type.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal interface ISingletonStreamSubscription<TData> where TData : class
    {
        event EventHandler<TData> Data;
    }
}
