/*
 * Turns each multi-face frame into PeekerData: which faces are users or peekers, whether the user
 * is present, looked away or was replaced by another face, and whether several users are
 * collaborating. It keeps the current and previous face arrays plus flags across calls, so frames
 * must be processed in order, and Reset clears the frame history. Entering collaboration is
 * immediate, while leaving it is delayed through a ThrottledInvoker.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;

[assembly: InternalsVisibleTo("UnitTests")]
namespace Tobii.Tech.NETCommon.TrackingDevice.Peeker
{
    internal class PeekerModel
    {
        private FaceData[] _faces;
        private FaceData[] _previousFaces;
        private bool _previousUserWasPresent;
        private bool _isCollaborating;
        private bool _userLookedAwayButStillTracking;
        private readonly ThrottledInvoker _delayedExitCollaboratorInvoker;
        private readonly IFacesJumpedHelper _facesJumpedHelper;

        /// <summary>
        /// Delay before collaboration ends once fewer than two users remain; left unset it is
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan ExitCollaborationStateTimeout { get; set; }

        public PeekerModel(ITimerFactory timerFactory, IFacesJumpedHelper facesJumpedHelper)
        {
            _facesJumpedHelper = facesJumpedHelper;
            _delayedExitCollaboratorInvoker = new ThrottledInvoker(timerFactory);
            Init();
        }

        public PeekerData Process(MultiFaceData multiFaceData)
        {
            var peekerData = new PeekerData
            {
                Peekers = new FaceData[0],
                Users = new FaceData[0]
            };

            // Invalid frames return empty lists and leave the stored faces untouched, so the next
            // valid frame is compared with the last valid one.
            if (multiFaceData.Validity == Validity.Invalid)
            {
                return peekerData;
            }
            
            _previousFaces = _faces;
            _faces = multiFaceData.Faces;

            peekerData.HasFaces = _faces.Length > 0;

            // Peekers are reported only when more than one face is seen, and faces whose attention
            // is Away are excluded.
            if (_faces.Length > 1)
            {
                peekerData.Peekers = _faces.Where(face =>
                    face.ToPeekerRole() != PeekerRole.NotPeeker && face.Attention != FaceAttention.Away)
                    .ToArray();
            }
            peekerData.Users = _faces.Where(face => face.ToPeekerRole() == PeekerRole.NotPeeker).ToArray();

            peekerData.UserIsPresent = peekerData.UserCount > 0 && _faces[0].Attention == FaceAttention.Toward;

            var facesJumped = _facesJumpedHelper.HasFaceJumped(_faces, _previousFaces);
            
            // Counts as turning around only when the jump comes with fewer faces than in the
            // previous frame.
            peekerData.UserTurnedAroundAndFaceSwitchedToPeeker = facesJumped && _previousFaces.Length > _faces.Length;
         
            UserLookedAwayButStillTracking(peekerData);
            peekerData.UserLookedAwayButStillTracking = _userLookedAwayButStillTracking;
            
            Collaborators(peekerData.Users.Length);
            peekerData.IsCollaborating = _isCollaborating;

            // Updated last because UserLookedAwayButStillTracking must read the previous frame's
            // value.
            _previousUserWasPresent = peekerData.UserIsPresent;
            return peekerData;
        }

        private void UserLookedAwayButStillTracking(PeekerData peekerData)
        {
            // Once set, the flag holds while UserCount stays above zero and the first face is not
            // looking toward; it can only start right after a frame where the user was present.
            if (_userLookedAwayButStillTracking)
            {
                _userLookedAwayButStillTracking =
                    (peekerData.UserCount > 0 && _faces[0].Attention != FaceAttention.Toward);
            }
            else
            {
                _userLookedAwayButStillTracking = (_previousUserWasPresent && peekerData.UserCount > 0 &&
                                                   _faces[0].Attention != FaceAttention.Toward);
            }
        }

        public void Reset()
        {
            _delayedExitCollaboratorInvoker.Reset();
            Init();
        }

        private void Init()
        {
            _faces = new FaceData[0];
            _previousFaces = new FaceData[0];
            _previousUserWasPresent = false;
        }

        private void Collaborators(int userCount)
        {
            // Two or more users start collaboration at once and cancel any pending exit.
            if (userCount > 1)
            {
                _delayedExitCollaboratorInvoker.Reset();
                _isCollaborating = true;
                return;
            }

            // With one or no user, an exit is scheduled once; a later frame with two users resets
            // it before it fires.
            if (_isCollaborating && !_delayedExitCollaboratorInvoker.IsRunning)
            {
                _delayedExitCollaboratorInvoker.Trigger(StopCollaborating, ExitCollaborationStateTimeout,
                    TriggerMethod.IgnoreIfAlreadyTriggered);
            }
        }

        private void StopCollaborating()
        {
            _isCollaborating = false;
        }
    }
}
