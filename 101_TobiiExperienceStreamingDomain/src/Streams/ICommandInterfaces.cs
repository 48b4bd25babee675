/*
 * Groups the device command handlers for Face ID enrollment, camera selection and pause/resume;
 * each has its own availability flag and change event.
 */
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice;

namespace Tobii.Experience.Streaming.Domain.Streams
{
    public interface ICommandInterfaces
    {
        IFaceIdEnrollmentHandler FaceIdEnrollmentHandler { get; }
        ICameraSelectionHandler CameraSelectionHandler { get; }

        IPauseResumeDeviceHandler PauseResumeDeviceHandler { get; }
    }
}
