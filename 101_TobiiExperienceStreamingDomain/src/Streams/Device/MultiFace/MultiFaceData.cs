/*
 * Mutable multi-face sample; nothing ties NumberOfFaces to Faces.Length.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace
{
    public class MultiFaceData
    {
        public Validity Validity;
        public int NumberOfFaces;
        public FaceData[] Faces;
    }
}
