/*
 * Wraps an IFaceIdEnrollmentHandler that can be replaced at run time, forwarding every property
 * and action to the current handler and re-raising its events with the wrapper as sender.
 * Subscribers attach once to the wrapper and keep receiving events across swaps. Swap compares the
 * old and new state and raises an event only where the visible values differ.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment
{
    internal class SwapFaceIdEnrollmentHandler : IFaceIdEnrollmentHandler
    {
        private IFaceIdEnrollmentHandler _underlyingHandler;
        public bool Available => _underlyingHandler.Available;
        public bool Enrolled => _underlyingHandler.Enrolled;
        public bool ReEnrollmentNeeded => _underlyingHandler.ReEnrollmentNeeded;

        public event EventHandler<bool> EnrolledChanged;
        public event EventHandler<bool> AvailableChanged;

        public SwapFaceIdEnrollmentHandler(IFaceIdEnrollmentHandler underlyingHandler)
        {
            Swap(underlyingHandler);
        }

        public bool ClearEnrollment()
        {
            return _underlyingHandler.ClearEnrollment();
        }

        public bool Enroll()
        {
            return _underlyingHandler.Enroll();
        }

        public void RefreshEnrollmentStatus()
        {
            _underlyingHandler.RefreshEnrollmentStatus();
        }

        /// <summary>
        /// newHandler must not be null. Events are unhooked from the old handler first so it no
        /// longer reaches this wrapper's subscribers, and a missing old handler counts as
        /// unavailable and not enrolled. Example: an old handler with Enrolled false and
        /// ReEnrollmentNeeded false, replaced by one with Enrolled false and ReEnrollmentNeeded
        /// true, raises EnrolledChanged(false) even though Enrolled did not change.
        /// </summary>
        public void Swap(IFaceIdEnrollmentHandler newHandler)
        {
            if (_underlyingHandler != null)
            {
                _underlyingHandler.EnrolledChanged -= OnEnrolledChanged;
                _underlyingHandler.AvailableChanged -= OnAvailableChanged;
            }
            bool availableChanged = (_underlyingHandler?.Available ?? false) != newHandler.Available;
            bool enrolledChanged = (_underlyingHandler?.Enrolled ?? false) != newHandler.Enrolled
                                   || (_underlyingHandler?.ReEnrollmentNeeded ?? false) != newHandler.ReEnrollmentNeeded;
            _underlyingHandler = newHandler;
            _underlyingHandler.EnrolledChanged += OnEnrolledChanged;
            _underlyingHandler.AvailableChanged += OnAvailableChanged;
            if (availableChanged)
            {
                AvailableChanged?.Invoke(this, _underlyingHandler.Available);
            }

            if (enrolledChanged)
            {
                EnrolledChanged?.Invoke(this, _underlyingHandler.Enrolled);
            }
        }

        private void OnAvailableChanged(object sender, bool e)
        {
            AvailableChanged?.Invoke(this, e);
        }

        private void OnEnrolledChanged(object sender, bool e)
        {
            EnrolledChanged?.Invoke(this, e);
        }
    }
}
