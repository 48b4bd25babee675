/*
 * Plain holder for one multi-face result: user and peeker face arrays plus status flags. UserCount
 * and HasPeekers throw if their array is left null.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.Peeker
{
    public class PeekerData
    {
        public int UserCount => Users.Length;
        public bool HasPeekers => Peekers.Length > 0;

        public FaceData[] Peekers;
        public FaceData[] Users;
        public bool HasFaces;      
        public bool UserIsPresent;
        public bool IsCollaborating;
        public bool UserTurnedAroundAndFaceSwitchedToPeeker;
        public bool UserLookedAwayButStillTracking;
    }
}
