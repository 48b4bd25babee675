/*
 * Compares the current and previous face arrays to decide whether a face has jumped.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker
{
    internal interface IFacesJumpedHelper
    {
        bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces);
    }
}
