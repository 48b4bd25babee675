/*
 * Stands in when face ID enrollment is unsupported. It reports unavailable, not enrolled and no
 * re-enrollment needed, never raises its events, and throws NotImplementedException from every
 * action, so callers must check Available before calling them.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    internal class NullFaceIdEnrollmentHandler : IFaceIdEnrollmentHandler
    {
        public bool Available => false;
        public bool Enrolled => false;
        public bool ReEnrollmentNeeded => false;

        public event EventHandler<bool> EnrolledChanged;
        public event EventHandler<bool> AvailableChanged;

        public bool ClearEnrollment()
        {
            throw new NotImplementedException();
        }

        public bool Enroll()
        {
            throw new NotImplementedException();
        }

        public void RefreshEnrollmentStatus()
        {
            throw new NotImplementedException();
        }
    }
}
