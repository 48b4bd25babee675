namespace Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState
{
    public static class FaceIdStatusExtensions
    {
        /// <summary>
        /// True when face id saw a face that is not the enrolled user's.
        /// </summary>
        public static bool IsNotRecognized(this FaceIdStatus status) => status == FaceIdStatus.NotRecognized;
    }
}
