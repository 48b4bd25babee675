/*
 * Wraps a FaceIdContext as a command-interface subscription and passes Type, Enroll and
 * ClearEnrollment straight through to it. SubscriptionCount is 1 while a context is held and 0
 * once the reference is null.
 */
using System;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    internal sealed class FaceIdEnrollmentSubscription : IFaceIdEnrollmentSubscription
    {
        public FaceIdContext FaceIdContext { private get; set; }
        public int SubscriptionCount => FaceIdContext == null ? 0 : 1;

        public FaceIdEnrollmentSubscription(FaceIdContext faceIdContext)
        {
            FaceIdContext = faceIdContext;
        }
        
        /// <summary>
        /// Only drops the reference and does not dispose the context. Type, Enroll and
        /// ClearEnrollment dereference the context, so they must not be called after this.
        /// </summary>
        public void Dispose()
        {
            FaceIdContext = null;
        }

        public CommandInterfaceType Type => FaceIdContext.Type;

        public ResultCode Enroll()
        {
            return FaceIdContext.Enroll();
        }

        public ResultCode ClearEnrollment()
        {
            return FaceIdContext.ClearEnrollment();
        }
    }
}
