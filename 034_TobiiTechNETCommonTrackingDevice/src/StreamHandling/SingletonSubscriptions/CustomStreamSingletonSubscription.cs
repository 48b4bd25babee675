/*
 * Relays a numbered custom device stream, turning each raw byte message into a T with the supplied
 * converter before publishing it. StartSubscription attaches to the stream with the id given at
 * construction, and EndSubscription detaches from it. Send, called for each message, converts the
 * bytes and passes the result to OnData.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class CustomStreamSingletonSubscription<T> : SingletonStreamSubscriptionBase<T>, IReceiver<byte[]> where T : class
    {
        #region Variables

        private readonly Func<byte[], T> _dataConverter;
        private readonly uint _customStreamId;

        #endregion

        #region Constructor / Destructor

        public CustomStreamSingletonSubscription(uint customStreamId, Func<byte[], T> dataConverter, IDeviceStreams deviceStreams) 
            : base(deviceStreams, new BlockingQueueDataHandler<T>())
        {
            _customStreamId = customStreamId;
            _dataConverter = dataConverter;
        }

        #endregion

        #region Public Methods

        protected override ResultCode StartSubscription()
        {
            this.LogInfo($"Start custom stream {_customStreamId}");
            DeviceStreams.CustomStream(_customStreamId).Publisher.Attach(this).GetAwaiter().GetResult();
            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo($"End custom stream {_customStreamId}");
            DeviceStreams.CustomStream(_customStreamId).Publisher.Detach(this);
            return ResultCode.Success;
        }

        private void OnCustomData(byte[] response)
        {
            // The converter runs synchronously on the caller's thread, and whatever it returns,
            // including null, is passed to OnData.
            OnData(_dataConverter(response));
        }

        public Task Send(byte[] message)
        {
            OnCustomData(message);
            // Not async, so an exception from the converter or from OnData is thrown directly from
            // Send rather than stored in a task.
            return Task.CompletedTask;
        }

        #endregion
    }
}
