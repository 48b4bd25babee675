/*
 * Pairs a face identification status with an unsigned user identifier.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState
{
    public class FaceIdStateData
    {
        public FaceIdStatus Status { get; set; }
        public uint UserId { get; set; }
    }
}
