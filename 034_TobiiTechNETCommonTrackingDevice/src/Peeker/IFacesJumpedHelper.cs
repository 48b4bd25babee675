/*
 * Internal check that compares the current and previous face arrays and reports whether a face
 * jumped between them.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Tech.NETCommon.TrackingDevice.Peeker
{
    internal interface IFacesJumpedHelper
    {
        bool HasFaceJumped(FaceData[] currentFaces, FaceData[] previousFaces);
    }
}
