/*
 * Subscribes to the native head-pose stream and converts each native sample into a HeadPoseData
 * that is passed to OnData. StartSubscription registers _headPoseCallback through Interop on the
 * device context, and EndSubscription unregisters it. Both return the native result as a
 * ResultCode. Unlike the presence subscriptions, this class keeps no LatestData.
 */
using System;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    /// <summary>
    /// Represents head pose singleton subscription.
    /// </summary>
    internal sealed class HeadPoseSingletonSubscription : SingletonStreamSubscriptionBase<HeadPoseData>
    {
        /// <summary>
        /// The delegate is kept in a readonly field so it stays reachable for this object's
        /// lifetime. This stops the garbage collector from reclaiming it while native code may
        /// still call it.
        /// </summary>
        private readonly tobii_head_pose_callback_t _headPoseCallback;

        /// <summary>
        /// Initializes a new instance of <see cref="HeadPoseSingletonSubscription"/>.
        /// </summary>
        public HeadPoseSingletonSubscription(IDeviceHandler deviceHandler)
            : base(deviceHandler, new BlockingQueueDataHandler<HeadPoseData>(int.MaxValue))
        {
            _headPoseCallback = OnHeadPose;
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start head pose stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            // Passes zero as user data; OnHeadPose ignores its userData argument.
            return Interop.tobii_head_pose_subscribe(iInternalDevice.Context, _headPoseCallback, default(nint)).ToResultCode();
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End head pose stream");
            var iInternalDevice = DeviceHandler.Device as IInternalDevice;

            return Interop.tobii_head_pose_unsubscribe(iInternalDevice.Context).ToResultCode();
        }

        private void OnHeadPose(ref tobii_head_pose_t headPose, nint userData)
        {
            // Each native validity flag becomes Validity value 1 when it equals
            // TOBII_VALIDITY_VALID, and 0 otherwise. Position and each rotation axis carry their
            // own flag, so rotation X can be valid while Z is not. Timestamp and coordinates are
            // copied without conversion.
            var data = new HeadPoseData()
            {
                Timestamp = new Timestamp(){Value = headPose.timestamp_us},
                PositionValidity = (Validity)(headPose.position_validity == tobii_validity_t.TOBII_VALIDITY_VALID ? 1 : 0),
                Position = new Vector3() { X = headPose.position_xyz.x, Y = headPose.position_xyz.y, Z = headPose.position_xyz.z },
                RotationValidity = new HeadRotationValidity(
                    (Validity)(headPose.rotation_x_validity == tobii_validity_t.TOBII_VALIDITY_VALID ? 1 : 0),
                    (Validity)(headPose.rotation_y_validity == (tobii_validity_t.TOBII_VALIDITY_VALID) ? 1 : 0),
                    (Validity)(headPose.rotation_z_validity == (tobii_validity_t.TOBII_VALIDITY_VALID) ? 1 : 0)),
                Rotation = new Vector3() { X = headPose.rotation_xyz.x, Y = headPose.rotation_xyz.y, Z = headPose.rotation_xyz.z }
            };

            OnData(data);
        }
    }
}
