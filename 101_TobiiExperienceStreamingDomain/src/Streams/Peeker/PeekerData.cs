/*
 * Holds one frame's result from PeekerModel: the faces split into peekers and users, plus
 * presence, collaboration and look-away flags.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker
{
    public class PeekerData
    {
        public FaceData[] Peekers;

        public FaceData[] Users;

        public bool HasFaces;

        public bool UserIsPresent;

        public bool IsCollaborating;

        public bool UserTurnedAroundAndFaceSwitchedToPeeker;

        public bool UserLookedAwayButStillTracking;

        /// <summary>
        /// Users and Peekers must be non-null for these properties to work.
        /// </summary>
        public int UserCount => Users.Length;

        public bool HasPeekers => Peekers.Length != 0;

        public bool HasUsers => UserCount > 0;
    }
}
