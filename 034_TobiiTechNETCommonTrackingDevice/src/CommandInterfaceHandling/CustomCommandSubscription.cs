/*
 * Minimal subscription that only reports its command interface type. Dispose does nothing here,
 * but derived classes may override it.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal class CustomCommandSubscription : ICommandInterfaceSubscription
    {
        private readonly CommandInterfaceType _commandInterfaceType;

        public CustomCommandSubscription(
            CommandInterfaceType commandInterfaceType)
        {
            _commandInterfaceType = commandInterfaceType;
        }

        public virtual void Dispose() { }

        public CommandInterfaceType Type => _commandInterfaceType;
    }
}
