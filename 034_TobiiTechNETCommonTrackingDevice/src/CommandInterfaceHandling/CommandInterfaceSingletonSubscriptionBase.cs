/*
 * Handle-counting base for a shared command interface. TrySubscribe adds handles and calls
 * StartSubscription when it runs while unsubscribed; Unsubscribe calls EndSubscription when the
 * last handle leaves. ErrorState keeps the latest start or end result and raises ErrorStateChanged
 * only when that result changes. A device change resets IsSubscribed and, if a device is present
 * and handles remain, reruns the start step without adding a handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal abstract class CommandInterfaceSingletonSubscriptionBase : IDisposable, ICommandInterfaceSingletonSubscription, IErrorState
    {
        public abstract CommandInterfaceType Type { get; }

        public int SubscriptionCount => _subscribers.Count;

        /// <summary>
        /// Starts as DeviceNotStarted, so the first successful start raises ErrorStateChanged with
        /// Ok.
        /// </summary>
        private ResultCode _errorState = ResultCode.DeviceNotStarted;

        public event EventHandler<ResultCode> ErrorStateChanged;

        protected readonly IDevices Devices;
        protected bool IsSubscribed = false;

        private readonly object _lock = new object();
        protected readonly List<IDisposable> _subscribers = new List<IDisposable>();

        protected CommandInterfaceSingletonSubscriptionBase(IDevices devices)
        {
            Devices = devices;
            Devices.Changed += DeviceHandlerOnChanged;
        }

        protected virtual ResultCode StartSubscription()
        {
            return ResultCode.Ok;
        }
    
        protected virtual ResultCode EndSubscription()
        {
            return ResultCode.Ok;
        }

        /// <summary>
        /// Start runs only while unsubscribed. When ErrorState is Ok, a non-null candidate is added
        /// and IsSubscribed is set; a null candidate is used for re-subscription after a device
        /// change. On failure nothing is added and false is returned.
        /// </summary>
        protected virtual bool TrySubscribe(IDisposable candidateSubscription)
        {
            lock (_lock)
            {
                if (!IsSubscribed)
                {
                    ErrorState = StartSubscription();
                }

                if (ErrorState == ResultCode.Ok)
                {
                    if(candidateSubscription != null)
                    {
                        _subscribers.Add(candidateSubscription);
                    }

                    IsSubscribed = true;
                }

                return ErrorState == ResultCode.Ok;
            }
        }

        /// <summary>
        /// Runs under the lock; C# monitors are re-entrant, so the lock that TrySubscribe takes on
        /// the same object does not block.
        /// </summary>
        private void DeviceHandlerOnChanged(object sender, Tobii.Experience.Streaming.DeviceAdapter.Device.IInternalDevice device)
        {
            lock (_lock)
            {
                IsSubscribed = false;
                if (Devices.Device != null && _subscribers.Any())
                {
                    TrySubscribe(null);
                }
            }
        }

        public void Unsubscribe(IDisposable subscription)
        {
            lock (_lock)
            {
                // While unsubscribed, the handle is only dropped; EndSubscription is skipped
                // because nothing was started.
                if (!IsSubscribed)
                {
                    _subscribers.Remove(subscription);
                    return;
                }

                if (_subscribers.Remove(subscription))
                {
                    if (!_subscribers.Any())
                    {
                        // IsSubscribed clears only when EndSubscription reports Ok.
                        ErrorState = EndSubscription();
                        if (ErrorState == ResultCode.Ok)
                        {
                            IsSubscribed = false;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                Devices.Changed -= DeviceHandlerOnChanged;
                if (!_subscribers.Any())
                {
                    return;
                }

                // Iterates over a copy because each handle's Dispose calls Unsubscribe, which
                // removes it from the list and may already end the subscription; the later check
                // covers any handles left.
                foreach (var subscription in _subscribers.ToArray())
                {
                    subscription.Dispose();
                }

                if (_subscribers.Any())
                {
                    _subscribers.Clear();
                    EndSubscription();
                }
            }
        }

        public ResultCode ErrorState
        {
            get => _errorState;
            // The value is compared first, so the event fires only on a real change, inside the
            // caller's lock.
            private set
            {
                if (_errorState == value)
                {
                    return;
                }

                _errorState = value;
                ErrorStateChanged?.Invoke(this, _errorState);
            }
        }
    }
}
