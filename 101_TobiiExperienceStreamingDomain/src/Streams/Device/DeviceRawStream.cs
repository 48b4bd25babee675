/*
 * Bridges a device subscriber to an outbound endpoint. The device subscription is opened through
 * Subscribe when the first receiver attaches, and closed through Unsubscribe when the last one
 * detaches. Each incoming value is cached and forwarded to the receivers. With hydration on,
 * receivers that attach later get the cached value at once. A second endpoint sends the current
 * availability to each receiver as it attaches.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Streams.Device
{
internal class DeviceRawStream<TMessage> : IAvailabilityStream<TMessage>
    where TMessage : class
{
    public IPublisher<TMessage> Publisher => _outbound;
    public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

    public Availability Availability { get; protected set; }

    private readonly IOutboundEndpoint<TMessage> _outbound;
    private readonly IOutboundEndpoint<Availability> _outboundAvailability;

    /// <summary>
    /// Most recent device value, read only for hydration; while it is still null, a receiver
    /// attaching later is sent nothing.
    /// </summary>
    private TMessage _lastValue;

    public DeviceRawStream(ISubscriber<TMessage> subscriber,
                           bool enableHydration,
                           bool isAvailable)
    {
        Availability = new Availability(isAvailable);

        _outbound = new OutboundEndpoint<TMessage>(false);
        _outbound.OnFirstReceiverAttached += async (sender, args) 
            => Subscribe(subscriber, OnData);
      
        _outbound.OnLastReceiverDetached += (sender, args) 
            => Unsubscribe(subscriber);
      
        if (enableHydration)
        {
            // Only later receivers are hydrated; the first receiver starts the device subscription
            // and gets values as they arrive.
            _outbound.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                if (_lastValue != null)
                {
                    this.LogDebug($"Hydrating: {_lastValue}");
                    await receiver.Send(_lastValue);
                }
            };
        }

        _outboundAvailability = new OutboundEndpoint<Availability>(false);
        _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) 
            => await receiver.Send(Availability);
      
        _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver) 
            => await receiver.Send(Availability);
    }

    protected virtual void Unsubscribe(ISubscriber<TMessage> subscriber)
    {
        subscriber.Unsubscribe();
    }

    /// <summary>
    /// Virtual so a subclass can change how the device subscription is opened; the base registers
    /// OnData as the callback.
    /// </summary>
    protected virtual void Subscribe(ISubscriber<TMessage> subscriber, Action<TMessage> onData)
    {
        subscriber.Subscribe(OnData);
    }

    /// <summary>
    /// Virtual hook for each value; an override that skips the base loses both caching and
    /// forwarding.
    /// </summary>
    protected virtual async Task OnDataAsync(TMessage data)
    {
        _lastValue = data;
        
        await _outbound.Send(data);
    }

    /// <summary>
    /// Device callback entry point; it blocks the calling thread until OnDataAsync has cached the
    /// value and finished sending it.
    /// </summary>
    private void OnData(TMessage data)
    {
        OnDataAsync(data).GetAwaiter().GetResult();
    }
}
}
