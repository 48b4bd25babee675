/*
 * Brings virtual camera frames to 1280x720. Frames already at that size are forwarded as they are,
 * and any other size is scaled through IImageModification into one reusable unmanaged buffer,
 * which is sent as a new frame. The upstream stream is consumed only while the output has
 * receivers. The buffer is created on the first frame that needs scaling and is freed on stop.
 * Availability mirrors the upstream stream and is republished only when it changes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Messaging;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public class ResizeStream : IAvailabilityStream<VirtualCameraData>
    {
        internal const int ImageWidth = 1280;
        internal const int ImageHeight = 720;
        /// <summary>
        /// 1.5 bytes per pixel: 1280*720*3/2 = 1,382,400 bytes, the size of the scaling buffer.
        /// </summary>
        internal const int ExpectedDataSize = ImageWidth * ImageHeight * 3 / 2;

        private readonly IAvailabilityStream<VirtualCameraData> _virtualCameraStream;
        private readonly IImageModification _imageModification;
        private readonly InboundEndpoint<VirtualCameraData> _virtualCameraStreamEndpoint;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;

        private readonly OutboundEndpoint<VirtualCameraData> _outbound;
        private UnmanagedByteArray _resizeUnmanagedByteArray;
        private readonly object _resizeLock = new object();

        public IPublisher<VirtualCameraData> Publisher => _outbound;

        public Availability Availability { get; private set; }

        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        /// <summary>
        /// Starts at the expected size, so nothing is logged until a frame with a different length
        /// arrives.
        /// </summary>
        private int _currentDataLength = ExpectedDataSize;

        public ResizeStream(
            IAvailabilityStream<VirtualCameraData> virtualCameraStream,
            IImageModification imageModification)
        {
            _virtualCameraStream = virtualCameraStream;
            _imageModification = imageModification;
            _virtualCameraStreamEndpoint = new InboundEndpoint<VirtualCameraData>(new Messaging.Execution.DirectInvocationExecutor(), HandleMessage);
            _outbound = new OutboundEndpoint<VirtualCameraData>();

            _outbound.OnFirstReceiverAttached += async (sender, args) => { await Start(); };
            _outbound.OnLastReceiverDetached += (sender, args) => { Stop(); };

            _outboundAvailability = new OutboundEndpoint<Availability>();
            // Each receiver, first or later, gets the current availability immediately on attach.
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) => { await receiver.Send(Availability); };
            _outboundAvailability.OnSubsequentReceiverAttached += async (_, receiver) => { await receiver.Send(Availability); };

            Availability = new Availability(virtualCameraStream.Availability.Available);
            var availabilityEndpoint = new InboundEndpoint<Availability>(new Messaging.Execution.DirectInvocationExecutor(), HandleAvailability);
            _virtualCameraStream.AvailabilityPublisher.Attach(availabilityEndpoint);
        }

        private async Task HandleMessage(VirtualCameraData cameraData)
        {
            // Logging goes by byte length, while the scaling decision below goes by width and
            // height.
            LogDataLengthChange(cameraData.Data.DataLength);

            // Frames already at the target dimensions are forwarded without copying.
            if (cameraData.ImageWidth == ImageWidth && cameraData.ImageHeight == ImageHeight)
            {
                await _outbound.Send(cameraData);
                return;
            }

            UnmanagedByteArray resizeData;
            // The lock keeps buffer creation and scaling from overlapping with Stop, which
            // disposes the buffer under the same lock.
            lock (_resizeLock)
            {
                if (_resizeUnmanagedByteArray == null)
                {
                    _resizeUnmanagedByteArray = new UnmanagedByteArray(new byte[ExpectedDataSize]);
                }

                cameraData.Data.Invoke(data =>
                {
                    ScaleImage(data, cameraData.ImageWidth, cameraData.ImageHeight);
                });
                // Every scaled frame carries this same buffer object, and each new scale
                // overwrites the previous contents.
                resizeData = _resizeUnmanagedByteArray;
            }

            await _outbound.Send(new VirtualCameraData
            {
                Data = resizeData,
                ImageHeight = ImageHeight,
                ImageWidth = ImageWidth
            });
        }

        private void ScaleImage(IntPtr sourceData, int width, int height)
        {
            // Runs inside the source frame's Invoke, so both buffers' locks are held while
            // scaling.
            _resizeUnmanagedByteArray.Invoke(destinationData =>
            {
                _imageModification.ScaleImage(sourceData, width, height, destinationData, ImageWidth, ImageHeight);
            });
        }

        private void LogDataLengthChange(int dataLength)
        {
            if (_currentDataLength != dataLength)
            {
                // Logs only on transitions between the expected length and any other length, not
                // on every frame.
                this.LogDebug(dataLength == ExpectedDataSize
                    ? "Camera image has the correct size, stop rescaling."
                    : "Camera image has the wrong size, rescaling.");

                _currentDataLength = dataLength;
            }
        }

        private async Task HandleAvailability(Availability availability)
        {
            // The message itself is ignored; the upstream Availability property is compared with
            // the cached value, and only a difference is republished.
            if (Availability.Available == _virtualCameraStream.Availability.Available)
                return;

            Availability = new Availability(_virtualCameraStream.Availability.Available);
            await _outboundAvailability.Send(Availability);
        }

        private async Task Start()
        {
            this.LogDebug("Starting virtual resize stream");
            await _virtualCameraStream.Publisher.Attach(_virtualCameraStreamEndpoint);
        }

        private void Stop()
        {
            this.LogDebug("Stopping virtual resize stream");
            _virtualCameraStream.Publisher.Detach(_virtualCameraStreamEndpoint);
            // The buffer is released on stop and reallocated lazily by the next frame that needs
            // scaling.
            lock (_resizeLock)
            {
                _resizeUnmanagedByteArray?.Dispose();
                _resizeUnmanagedByteArray = null;
            }
        }
    }
}
