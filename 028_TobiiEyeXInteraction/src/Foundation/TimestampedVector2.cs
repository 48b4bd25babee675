/*
 * Pairs a Vector2 with a double timestamp in one value whose parts are set only by the
 * constructor.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class TimestampedVector2
    {
        public Vector2 Vector2 { get; private set; }

        public double Timestamp { get; private set; }

        public TimestampedVector2(Vector2 vector2, double timestamp)
        {
            Vector2 = vector2;
            Timestamp = timestamp;
        }
    }
}
