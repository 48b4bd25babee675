/*
 * Face ID enrollment contract: availability, enrollment and re-enrollment state with change
 * events, plus enroll, clear and a manual status refresh.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    public interface IFaceIdEnrollmentHandler
    {
        bool Available { get; }
        bool Enrolled { get; }
        bool ReEnrollmentNeeded { get; }
        event EventHandler<bool> EnrolledChanged;
        event EventHandler<bool> AvailableChanged;
        bool ClearEnrollment();
        bool Enroll();
        void RefreshEnrollmentStatus();
    }
}
