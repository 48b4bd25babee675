/*
 * Exposes the static FacesUtils face-jump check through IFacesJumpedHelper, which PeekerModel
 * receives in its constructor.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker;

internal sealed class FacesJumpedHelper : IFacesJumpedHelper
{
    public bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces)
    {
        return FacesUtils.HasFaceJumped(currentFaces, previousFaces);
    }
}
