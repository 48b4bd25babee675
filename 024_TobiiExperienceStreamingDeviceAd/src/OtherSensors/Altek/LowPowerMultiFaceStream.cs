/*
 * Turns FaceInfo samples into MultiFaceData and derives each face's attention from head yaw and
 * pitch. A display attention stream is subscribed only while this stream has receivers: the first
 * attached receiver attaches the inbound endpoint, and the last detach removes it. Its messages
 * only update a static flag, which Transform then uses to overwrite the first face's attention.
 * Because the flag is static, every instance shares it, and the latest message from any instance's
 * display attention stream wins.
 */
using System;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using ExecutorIExecutor = Tobii.Experience.Streaming.Domain.Messaging.Execution.IExecutor;
using ExecutorDirectInvocationExecutor = Tobii.Experience.Streaming.Domain.Messaging.Execution.DirectInvocationExecutor;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class LowPowerMultiFaceStream : TransformAvailabilityStream<FaceInfo, MultiFaceData>
    {
        /// <summary>
        /// The limit in degrees for both yaw and pitch. The comparison is strict, so exactly 45
        /// counts as inattentive.
        /// </summary>
        private const int MaxHeadAngle = 45;

        private readonly Domain.Messaging.InboundEndpoint<Domain.Streams.DisplayAttention.DisplayAttentionData> _displayAttentionStreamEndpoint;

        /// <summary>
        /// Starts false, so until a display attention message arrives the first face is reported
        /// Inattentive.
        /// </summary>
        private static bool _attentionScreenIsTrackedScreen = false;

        public LowPowerMultiFaceStream(
            IAvailabilityStream<FaceInfo> source,
            IAvailabilityStream<Domain.Streams.DisplayAttention.DisplayAttentionData> displayAttentionStream
        ) : base(source, Transform)
        {
            // One endpoint is reused for every attach and detach. The casts below require
            // Publisher to be an OutboundEndpoint<MultiFaceData>, and they throw
            // InvalidCastException otherwise.
            _displayAttentionStreamEndpoint = new Domain.Messaging.InboundEndpoint<Domain.Streams.DisplayAttention.DisplayAttentionData>(new ExecutorDirectInvocationExecutor(), HandleMessage);
            ((Domain.Messaging.OutboundEndpoint<MultiFaceData>)Publisher).OnFirstReceiverAttached += async (_, receiver) =>
            {
                // Since the enumerable is not obtainable from IReceiver<>, we can't use the convenient AttachAll() method here.
                await displayAttentionStream.Publisher.Attach(_displayAttentionStreamEndpoint);
            };
            ((Domain.Messaging.OutboundEndpoint<MultiFaceData>)Publisher).OnLastReceiverDetached += (_, args) =>
            {
                displayAttentionStream.Publisher.Detach(_displayAttentionStreamEndpoint);
            };
        }

        private System.Threading.Tasks.Task HandleMessage(Domain.Streams.DisplayAttention.DisplayAttentionData data)
        {
            _attentionScreenIsTrackedScreen = data.AttentionScreenIsTrackedScreen;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private static MultiFaceData Transform(FaceInfo info)
        {
            var data = new MultiFaceData
            {
                Validity = Domain.Streams.Device.Validity.Valid,
                NumberOfFaces = info.Total_Faces,
                Faces = info.Faces.Select(f => new FaceData
                {
                    Distance = f.Distance_MM,
                    X = (float)f.Coordinates_Normalized.X,
                    Y = (float)f.Coordinates_Normalized.Y,
                    Width = (float)f.Bounding_Box.Width_Normalized,
                    Height = (float)f.Bounding_Box.Height_Normalized,
                    Attention = RotationToAttention(f.Rotation)
                }).ToArray()
            };

            // Only the first face takes the shared display attention flag, which replaces its
            // rotation-based value; later faces keep the result from RotationToAttention.
            if (data.NumberOfFaces > 0)
            {
                // Band-aid fix until we have valid attention for all faces between 13 and 22 (bugfix is expected in 22.2).
                data.Faces[0].Attention = _attentionScreenIsTrackedScreen
                    ? FaceAttention.Attentive
                    : FaceAttention.Inattentive;
            }

            return data;
        }

        /// <summary>
        /// For example, yaw 30 and pitch -50 give absolute values 30 and 50. Because 50 is not
        /// below 45, the face is Inattentive.
        /// </summary>
        private static FaceAttention RotationToAttention(Rotation rotation)
        {
            var yawUserAtFrontOfScreen = Math.Abs(rotation.Yaw) < MaxHeadAngle;
            var pitchUserAtFrontOfScreen = Math.Abs(rotation.Pitch) < MaxHeadAngle;

            return yawUserAtFrontOfScreen && pitchUserAtFrontOfScreen ? FaceAttention.Attentive : FaceAttention.Inattentive;
        }
    }
}
