/*
 * Internal extension that lets the owner set the user name, push a new FaceIdStatus and run a
 * pre-subscribe step.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    internal interface IInternalFaceIdEnrollmentHandler : IFaceIdEnrollmentHandler
    {
        string UserName { get; set; }
        void UpdateEnrolled(FaceIdStatus faceIdStatus);
        bool PreSubscribeAction();

    }
}
