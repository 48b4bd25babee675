/*
 * Instance wrapper that exposes FacesUtils.HasFaceJumped through IFacesJumpedHelper, so
 * PeekerModel can be given a substitute for it.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Tech.NETCommon.TrackingDevice.Peeker
{
    internal sealed class FacesJumpedHelper : IFacesJumpedHelper
    {
        public bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces)
        {
            return FacesUtils.HasFaceJumped(currentFaces, previousFaces);
        }
    }
}
