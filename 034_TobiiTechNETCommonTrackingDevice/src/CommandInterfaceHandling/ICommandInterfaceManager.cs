/*
 * Creates command interface subscriptions by type, and is itself disposable.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    public interface ICommandInterfaceManager : IDisposable
    {
        ICommandInterfaceSubscription Subscribe(CommandInterfaceType commandInterfaceType);
    }
}
