/*
 * Turns each MultiFaceData frame into PeekerData, keeping the last valid faces, last presence, a
 * look-away latch and a collaboration flag between calls. Process splits faces by distance into
 * users and peekers, asks IFacesJumpedHelper about a face jump, then updates the latch and the
 * collaboration state. Collaboration ends only through a timer.
 */
using System;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.Timing;
using Facing = Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace.FaceAttention;


namespace Tobii.Experience.Streaming.Domain.Streams.Peeker
{
    internal class PeekerModel
    {
        /// <summary>
        /// Delay between the user count dropping to one or zero and IsCollaborating turning false;
        /// TimeSpan.Zero until set.
        /// </summary>
        public TimeSpan ExitCollaborationStateTimeout { get; set; }

        private FaceData[] _faces;

        private FaceData[] _previousFaces;

        private bool _previousUserWasPresent;

        private bool _isCollaborating;

        private bool _userLookedAwayButStillTracking;

        private readonly ThrottledInvoker _delayedExitCollaboratorInvoker;

        private readonly IFacesJumpedHelper _facesJumpedHelper;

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
                Peekers = Array.Empty<FaceData>(),
                Users = Array.Empty<FaceData>()
            };

            // Invalid frames return empty arrays with every flag false and leave the stored faces
            // and presence as they were, so the next valid frame is compared with the last valid
            // one.
            if (multiFaceData.Validity == Validity.Invalid)
            {
                return peekerData;
            }

            _previousFaces = _faces;
            _faces = multiFaceData.Faces;
            peekerData.HasFaces = _faces.Length != 0;

            // A lone face is never a peeker; with two or more faces, any face that is not
            // NotPeeker by distance and not turned away counts, so NotSure faces are included.
            if (_faces.Length > 1)
            {
                peekerData.Peekers = _faces.Where(face => face.ToPeekerRole() != PeekerRole.NotPeeker
                                                          && face.Attention != Facing.TurnedAway)
                    .ToArray();
            }

            peekerData.Users = _faces.Where(face => face.ToPeekerRole() == PeekerRole.NotPeeker).ToArray();
            // Presence depends on the first face's attention, even when that first face is not
            // itself a user.
            peekerData.UserIsPresent = peekerData.HasUsers && _faces[0].Attention == Facing.TurnedToScreen;
          
            // Determine whether there is a jump.
            var hadFaceJump = _facesJumpedHelper.HasFaceJumped(_faces, _previousFaces);

            // Only a switch to a peeker is detected here.
            peekerData.UserTurnedAroundAndFaceSwitchedToPeeker =
                hadFaceJump && _previousFaces.Length > _faces.Length;

            // Must run before _previousUserWasPresent is overwritten below, because the latch
            // compares last frame's presence with this frame's.
            UserLookedAwayButStillTracking(peekerData);
            peekerData.UserLookedAwayButStillTracking = _userLookedAwayButStillTracking;

            Collaborators(peekerData.Users.Length);
            peekerData.IsCollaborating = _isCollaborating;
           
            _previousUserWasPresent = peekerData.UserIsPresent;
            return peekerData;
        }

        /// <summary>
        /// Latch: it sets when the user was present last frame and is not now, while users remain
        /// and the first face is not turned away. It then stays set until there are no users or the
        /// first face turns away.
        /// </summary>
        private void UserLookedAwayButStillTracking(PeekerData peekerData)
        {
            if (_userLookedAwayButStillTracking)
            {
                _userLookedAwayButStillTracking = peekerData.HasUsers && _faces[0].Attention != Facing.TurnedAway;
                return;
            }

            _userLookedAwayButStillTracking = _previousUserWasPresent
                                              && !peekerData.UserIsPresent
                                              && peekerData.HasUsers
                                              && _faces[0].Attention != Facing.TurnedAway;
        }

        public void Reset()
        {
            _delayedExitCollaboratorInvoker.Reset();
            Init();
        }

        /// <summary>
        /// Leaves _isCollaborating and _userLookedAwayButStillTracking unchanged.
        /// </summary>
        private void Init()
        {
            _faces = Array.Empty<FaceData>();
            _previousFaces = Array.Empty<FaceData>();
            _previousUserWasPresent = false;
        }

        /// <summary>
        /// With more than one user, the flag is set at once and the invoker is reset. Otherwise,
        /// while collaborating, the exit is triggered only if the invoker is not already running,
        /// so later single-user frames do not re-arm it.
        /// </summary>
        private void Collaborators(int userCount)
        {
            if (userCount > 1)
            {
                _delayedExitCollaboratorInvoker.Reset();
                _isCollaborating = true;
                return;
            }

            if (_isCollaborating && !_delayedExitCollaboratorInvoker.IsRunning)
            {
                _delayedExitCollaboratorInvoker.Trigger(StopCollaborating, ExitCollaborationStateTimeout);
            }
        }

        private void StopCollaborating()
        {
            _isCollaborating = false;
        }
    }
}
