/*
 * Subscribes to the internal multiple-faces stream and turns each native report into a
 * MultiFaceData that holds only faces with a usable region. The callback filters the native face
 * array and copies each kept face's region, distance and attention into a FaceData. It then passes
 * the result to OnData. Start and end register and unregister the callback on the device context.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents multi face singleton subscription.
    /// </summary>
    internal sealed class MultiFaceSingletonSubscription : SingletonStreamSubscriptionBase<MultiFaceData>
    {
        /// <summary>
        /// Kept in a field so the delegate given to native code stays reachable while this object
        /// lives.
        /// </summary>
        private readonly tobii_multiple_faces_callback_t _multiFaceCallback;

        /// <summary>
        /// Initializes a new instance of <see cref="MultiFaceSingletonSubscription"/>.
        /// </summary>
        public MultiFaceSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<MultiFaceData>(int.MaxValue))
        {
            _multiFaceCallback = OnMultiFace;
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start multi face stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return InternalInterop.tobii_multiple_faces_subscribe(iInternalDevice.Context, _multiFaceCallback, default(nint)).ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End multi face stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return InternalInterop.tobii_multiple_faces_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        private void OnMultiFace(ref tobii_multiple_faces_t data, nint userData)
        {
            var validFaceData = new List<tobii_face_data_t>();

            // Only the first face_count entries of face_data are read.
            for (int i = 0; i < data.face_count; i++)
            {
                var faceDataWidth = data.face_data[i].region.width;
                var faceDataHeight = data.face_data[i].region.height;

                // A face is kept only when both width and height are positive. For example,
                // face_count 3 with regions 40x50, 0x50 and 30x30 keeps two faces, so
                // NumberOfFaces is 2 rather than 3.
                if (!(faceDataWidth <= 0) && !(faceDataHeight <= 0))
                {
                    validFaceData.Add(data.face_data[i]);
                }
            }

            // Validity is taken from the native report and does not depend on how many faces were
            // kept. A valid report can therefore carry zero faces.
            var multiFaceData = new MultiFaceData()
            {
                Validity = (Validity)(data.validity == tobii_validity_t.TOBII_VALIDITY_VALID ? 1 : 0),
                NumberOfFaces = validFaceData.Count,
                Faces = validFaceData.Select(f => new FaceData()
                {
                    X = f.region.left,
                    Y = f.region.top,
                    Width = f.region.width,
                    Height = f.region.height,
                    Distance = f.distance_mm,
                    Attention = ConvertAttentionEnum(f.attention)
                }).ToArray()
            };

            OnData(multiFaceData);
        }

        /// <summary>
        /// TurnedToScreen and TurnedAway map directly. TOBII_FACE_ATTENTION_UNKNOWN and any
        /// unlisted value become Unknown rather than throwing.
        /// </summary>
        private FaceAttention ConvertAttentionEnum(tobii_face_attention_t value)
        {
            switch (value)
            {
                case tobii_face_attention_t.TOBII_FACE_ATTENTION_TURNED_TO_SCREEN:
                    return FaceAttention.TurnedToScreen;
                case tobii_face_attention_t.TOBII_FACE_ATTENTION_TURNED_AWAY:
                    return FaceAttention.TurnedAway;
                case tobii_face_attention_t.TOBII_FACE_ATTENTION_UNKNOWN:
                default:
                    return FaceAttention.Unknown;
            }
        }
    }
}
