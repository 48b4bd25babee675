/*
 * Base for per-client handles: disposing one unregisters it from the shared singleton it was
 * created with, which ends the shared subscription once no handles remain.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal abstract class CommandInterfaceSubscriptionBase : IDisposable
    {
        private ICommandInterfaceSingletonSubscription _commandInterfaceSingletonSubscription;

        public CommandInterfaceSubscriptionBase(ICommandInterfaceSingletonSubscription commandInterfaceSingletonSubscription)
        {
            _commandInterfaceSingletonSubscription = commandInterfaceSingletonSubscription;
        }

        public void Dispose()
        {
            _commandInterfaceSingletonSubscription.Unsubscribe(this);
        }
    }
}
