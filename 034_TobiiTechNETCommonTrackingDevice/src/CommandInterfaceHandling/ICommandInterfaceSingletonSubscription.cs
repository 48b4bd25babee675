/*
 * Command interface subscription that also accepts other subscriptions back through Unsubscribe,
 * typed as IDisposable.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    public interface ICommandInterfaceSingletonSubscription : ICommandInterfaceSubscription
    {
        void Unsubscribe(IDisposable subscription);
    }
}
