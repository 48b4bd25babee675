/*
 * Per-face detection data and attention state. FaceAttention has many aliases, and its zero value
 * is TurnedToScreen, so a default FaceData reads as facing the screen.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace
{
    public enum FaceAttention
    {
        TurnedToScreen,
        TurnedAway,
        Unknown,
        TowardsTracker = TurnedToScreen,
        AwayFromTracker = TurnedAway,
        Attentive = TurnedToScreen,
        Inattentive = TurnedAway,
        Toward = TurnedToScreen,
        Away = TurnedAway
    }

    public struct FaceData
    {
        public float X;
        public float Y;
        public float Distance;
        public float Width;
        public float Height;
        public FaceAttention Attention;
    }
}
