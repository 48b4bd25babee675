/*
 * Tracks receivers on an outbound endpoint: async events for the first and later attachments, a
 * synchronous event when the last one detaches, and whether any remain.
 */
using Microsoft.VisualStudio.Threading;
using System;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    public interface IOutboundEndpointWatcher<TMessage>
    {
        event AsyncEventHandler<IReceiver<TMessage>> OnFirstReceiverAttached;
        event AsyncEventHandler<IReceiver<TMessage>> OnSubsequentReceiverAttached;
        event EventHandler OnLastReceiverDetached;
        bool HasAttachedReceivers { get; }
    }
}
