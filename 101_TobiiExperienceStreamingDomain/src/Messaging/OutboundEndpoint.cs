using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    /// <summary>
    /// Sends each message to every attached receiver in turn, in the order they attached. The
    /// first receiver raises OnFirstReceiverAttached, later ones OnSubsequentReceiverAttached, both
    /// after the receiver is in the list, so a message sent from the handler reaches it too. With
    /// the cache enabled, a receiver attaching while others are attached is first sent the last
    /// message; the cache is dropped when the last receiver detaches.
    /// </summary>
    public class OutboundEndpoint<TMessage> : IOutboundEndpoint<TMessage>
    {
        private readonly object _lock = new object();
        private readonly bool _enableCache;
        private List<IReceiver<TMessage>> _receivers = new List<IReceiver<TMessage>>();
        private bool _hasCachedMessage;
        private TMessage _cachedMessage;

        public event AsyncEventHandler<IReceiver<TMessage>> OnFirstReceiverAttached;
        public event AsyncEventHandler<IReceiver<TMessage>> OnSubsequentReceiverAttached;
        public event EventHandler OnLastReceiverDetached;

        public OutboundEndpoint(bool enableCache = false)
        {
            _enableCache = enableCache;
        }

        public bool HasAttachedReceivers
        {
            get { lock (_lock) return _receivers.Count > 0; }
        }

        public async Task<bool> Attach(IReceiver<TMessage> receiver)
        {
            bool first;
            bool replay;
            TMessage cached;
            lock (_lock)
            {
                if (_receivers.Contains(receiver))
                {
                    return false;
                }
                first = _receivers.Count == 0;
                replay = !first && _hasCachedMessage;
                cached = _cachedMessage;
                // Copy on write, so a Send in progress keeps the list it started with.
                _receivers = new List<IReceiver<TMessage>>(_receivers) { receiver };
            }

            if (replay)
            {
                await receiver.Send(cached);
            }
            var handler = first ? OnFirstReceiverAttached : OnSubsequentReceiverAttached;
            if (handler != null)
            {
                await handler.InvokeAsync(this, receiver);
            }
            return true;
        }

        public bool Detach(IReceiver<TMessage> receiver)
        {
            lock (_lock)
            {
                if (!_receivers.Contains(receiver))
                {
                    return false;
                }
                var receivers = new List<IReceiver<TMessage>>(_receivers);
                receivers.Remove(receiver);
                _receivers = receivers;
                if (receivers.Count > 0)
                {
                    return true;
                }
                _hasCachedMessage = false;
                _cachedMessage = default;
            }
            OnLastReceiverDetached?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public async Task Send(TMessage message)
        {
            List<IReceiver<TMessage>> receivers;
            lock (_lock)
            {
                receivers = _receivers;
                if (_enableCache && receivers.Count > 0)
                {
                    _hasCachedMessage = true;
                    _cachedMessage = message;
                }
            }
            foreach (var receiver in receivers)
            {
                await receiver.Send(message);
            }
        }
    }
}
