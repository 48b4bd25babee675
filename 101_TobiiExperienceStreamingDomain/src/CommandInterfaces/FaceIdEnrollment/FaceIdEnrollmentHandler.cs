/*
 * Tracks whether the current user is enrolled for face ID. It turns the user name into a numeric
 * user ID and sends it, along with enroll, clear and state requests, through the injected
 * IFaceIdStateActions. Setting UserName, constructing and RefreshEnrollmentStatus all run the same
 * path: push the parameters, then read the device state and derive Enrolled. Enroll and
 * ClearEnrollment update both Enrolled and ReEnrollmentNeeded after a successful call, while
 * UpdateEnrolled lets an outside status report set Enrolled alone. Enroll, ClearEnrollment and
 * PreSubscribeAction return false when Available is false, and Available is fixed at construction.
 */
using System;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    public class FaceIdEnrollmentHandler : IInternalFaceIdEnrollmentHandler
    {
        private readonly IFaceIdStateActions _actions;
        private string _userName;
        private bool _enrolled;

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                // Each new name is pushed to the device at once, so the setter itself may change
                // Enrolled and raise EnrolledChanged.
                SetUserParameterAndCheckEnrolled();
            }
        }

        public bool Available { get; }

        public bool Enrolled
        {
            get => _enrolled;
            private set
            {
                // EnrolledChanged is raised only on a real change, so repeated status reads with
                // the same result stay silent.
                if (_enrolled == value)
                {
                    return;
                }

                _enrolled = value;
                EnrolledChanged?.Invoke(this, _enrolled);
            }
        }

        public event EventHandler<bool> EnrolledChanged;
        public event EventHandler<bool> AvailableChanged;

        public bool ReEnrollmentNeeded { get; private set; }

        /// <summary>
        /// _actions and Available are assigned before the check runs because the check reads both.
        /// _userName is set through the field so the check runs once, not twice. No handler can be
        /// attached yet, so an Enrolled change made here raises no visible event.
        /// </summary>
        public FaceIdEnrollmentHandler(IFaceIdStateActions faceIdStateActions, string userName, bool isAvailable)
        {
            _userName = userName;
            _actions = faceIdStateActions;
            Available = isAvailable;
            SetUserParameterAndCheckEnrolled();
        }

        /// <summary>
        /// Re-sends the current user ID. It returns true only when the handler is available and the
        /// device accepts the parameters, and it neither reads nor changes the enrollment state.
        /// </summary>
        public bool PreSubscribeAction()
        {
            if (!Available)
            {
                return false;
            }

            var faceIdParameters = GetFaceIdParameters();
            if (!_actions.SetParameters(faceIdParameters))
            {
                return false;
            }
            return true;
        }

        public bool ClearEnrollment()
        {
            if (!Available)
            {
                return false;
            }

            var faceIdParameters = GetFaceIdParameters();
            if (!_actions.EnrollClear(faceIdParameters))
            {
                return false;
            }
            // Both flags are reset only after the device confirms the clear; on failure they keep
            // their old values.
            Enrolled = false;
            ReEnrollmentNeeded = false;
            return true;
        }

        public bool Enroll()
        {
            if (!Available)
            {
                return false;
            }
            var faceIdParameters = GetFaceIdParameters();
            if (!_actions.Enroll(faceIdParameters, out var result))
            {
                return false;
            }

            // AlreadyEnrolled counts as enrolled, but the method still returns false. Ok gives
            // true. AlreadyEnrolled gives false with Enrolled now true. Any other result leaves
            // both flags unchanged and gives false.
            if (result is FaceIdEnrollResult.AlreadyEnrolled  or FaceIdEnrollResult.Ok)
            {
                Enrolled = true;
                ReEnrollmentNeeded = false;
            }
            return result == FaceIdEnrollResult.Ok;
        }

        public void RefreshEnrollmentStatus()
        {
            SetUserParameterAndCheckEnrolled();
        }

        /// <summary>
        /// Unlike the refresh path, this neither checks Available nor touches ReEnrollmentNeeded.
        /// </summary>
        public void UpdateEnrolled(FaceIdStatus faceIdStatus)
        {
            Enrolled = StatusIsEnrolled(faceIdStatus);
        }

        private FaceIdParameters GetFaceIdParameters()
        {
            // For the name "ab" the fold gives 0*31+97 = 97, then 97*31+98 = 3105. Long names
            // exceed the uint range, which wraps in an unchecked context.
            var userName = UserName ?? string.Empty;
            // A fixed hash of the name (hash * 31 + char), so the same name maps to the same user ID
            // in every process and part. A null name hashes as the empty string.
            return new FaceIdParameters { userId = userName.Aggregate(0u, (hash, c) => hash * 31 + c) };
        }

        /// <summary>
        /// When the handler is unavailable, both flags are forced to false. If the device rejects
        /// the parameters, the state is still read so a pending re-enrollment can be flagged. If
        /// the device accepts them, Enrolled follows the reported status. A failed state read
        /// leaves everything unchanged.
        /// </summary>
        private void SetUserParameterAndCheckEnrolled()
        {
            if (!Available)
            {
                Enrolled = false;
                this.ReEnrollmentNeeded = false;
                return;
            }

            var faceIdParameters = GetFaceIdParameters();
            if (!_actions.SetParameters(faceIdParameters))
            {
                if (!_actions.GetState(out var faceIdStateData))
                {
                    return;
                }

                if (faceIdStateData.Status == FaceIdStatus.NewEnrollmentNeeded)
                {
                    ReEnrollmentNeeded = true;
                    // ReEnrollmentNeeded has no event of its own, so EnrolledChanged is raised
                    // with the unchanged Enrolled value to let subscribers see the
                    // ReEnrollmentNeeded change.
                    EnrolledChanged?.Invoke(this, Enrolled);
                }
                return;
            }

            if (!_actions.GetState(out var data))
            {
                return;
            }

            Enrolled = StatusIsEnrolled(data.Status);
        }

        /// <summary>
        /// Only these two statuses count as not enrolled; every other FaceIdStatus value counts as
        /// enrolled.
        /// </summary>
        private bool StatusIsEnrolled(FaceIdStatus status)
        {
            return status != FaceIdStatus.UserNotEnrolled
                   && status != FaceIdStatus.NewEnrollmentNeeded;
        }
    }
}
