/*
 * Shares one device stream among many Data handlers. The first handler added attaches to the
 * device through StartSubscription, and removing the last one detaches it through EndSubscription.
 * Incoming items go through OnData into the stream data handler, which raises its own Data event
 * back into OnStreamData for fan-out to every registered handler. Handler changes and start/stop
 * run under one lock, and ErrorState keeps the latest start or end result.
 */
using System;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    /// <summary>
    /// Base class for stream subscriptions.
    /// </summary>
    /// <typeparam name="TData">Stream data type.</typeparam>
    internal abstract class SingletonStreamSubscriptionBase<TData> : IDisposable, ISingletonStreamSubscription<TData>, IErrorState
        where TData : class
    {
        private readonly object _lock = new object();
        private readonly IStreamDataHandler<TData> _streamDataHandler;
        protected readonly IDeviceStreams DeviceStreams;
        private EventHandler<TData> DataHandler;
        protected bool IsSubscribed;
        protected TData LatestData;

        protected SingletonStreamSubscriptionBase(IDeviceStreams deviceStreams, IStreamDataHandler<TData> streamDataHandler)
        {
            _streamDataHandler = streamDataHandler;
            DeviceStreams = deviceStreams;
        }

        public event EventHandler<TData> Data
        {
            add
            {
                lock (_lock)
                {
                    this.LogInfo($"{value.Target} registered for {value.Method}");
                    DataHandler += value;
                    Subscribe();
                }

                // Replays the stored latest item to the new handler only, outside the lock. The
                // base never assigns LatestData, so replay happens only for subclasses that store
                // it.
                if (LatestData != null && value != null)
                {
                    value(this, LatestData);
                }
            }
            remove
            {
                lock (_lock)
                {
                    this.LogInfo($"{value.Target} unregistered for {value.Method}");
                    DataHandler -= value;

                    // Once the last handler leaves, the device is released and LatestData is
                    // reset, so a later subscriber does not receive stale data.
                    if (DataHandler == null || !DataHandler.GetInvocationList().Any())
                    {
                        Unsubscribe();
                        ClearLatestData();
                    }
                }
            }
        }

        /// <summary>
        /// Starts as GeneralError until a start succeeds. ErrorStateChanged fires only when the
        /// value actually changes.
        /// </summary>
        private ResultCode _errorState = ResultCode.ESupportedStreams_GeneralError;

        public event EventHandler<ResultCode> ErrorStateChanged;

        /// <summary>
        /// Gets the ErrorState of this subscription.
        /// </summary>
        public ResultCode ErrorState
        {
            get => _errorState;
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

        protected virtual void ClearLatestData()
        {
            LatestData = default;
        }

        private void Subscribe()
        {
            if (IsSubscribed)
            {
                return;
            }

            // Hooked before starting so that items arriving during the start are forwarded. It is
            // undone on failure, leaving IsSubscribed false so the next added handler retries.
            _streamDataHandler.Data += OnStreamData;
            ErrorState = StartSubscription();
            if (ErrorState == ResultCode.ESupportedStreams_Ok)
            {
                IsSubscribed = true;
                return;
            }

            _streamDataHandler.Data -= OnStreamData;
        }

        private void Unsubscribe()
        {
            if (!IsSubscribed)
            {
                return;
            }

            ErrorState = EndSubscription();
            _streamDataHandler.Data -= OnStreamData;
            if (ErrorState != ResultCode.ESupportedStreams_Ok)
            {
                this.LogDebug($"Un-subscription failed: {ErrorState}");
            }
            // Cleared even when EndSubscription fails, so a later handler starts afresh.
            IsSubscribed = false;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (!IsSubscribed)
                {
                    return;
                }

                // Ends the device stream directly, without updating ErrorState, unhooking
                // OnStreamData or clearing the registered handlers.
                EndSubscription();
                IsSubscribed = false;
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return DataHandler?.GetInvocationList().Length ?? 0;
                }
            }
        }

        protected void OnData(TData data)
        {
            _streamDataHandler.Add(data);
        }

        private void OnStreamData(object sender, TData data)
        {
            // Delegates are immutable, so this call uses the handler list as it stood when the
            // field was read.
            DataHandler?.Invoke(this, data);
        }

        protected abstract ResultCode StartSubscription();

        protected abstract ResultCode EndSubscription();
    }
}
