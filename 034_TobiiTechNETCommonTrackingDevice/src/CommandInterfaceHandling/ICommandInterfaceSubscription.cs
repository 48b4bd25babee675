/*
 * Base of the command interface subscriptions: it reports its type and is disposable.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{

    public interface ICommandInterfaceSubscription : IDisposable
    {
        CommandInterfaceType Type { get; }
    }
}
