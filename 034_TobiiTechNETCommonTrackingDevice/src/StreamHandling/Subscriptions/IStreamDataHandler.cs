/*
 * Internal handler that accepts data items through Add and exposes a Data event of the same
 * reference type.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal interface IStreamDataHandler<TData> where TData : class
    {
        event EventHandler<TData> Data;
        void Add(TData data);
    }
}
