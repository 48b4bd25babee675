using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    /// <summary>
    /// One wheel step at the cursor position; the sign of Delta is the direction.
    /// </summary>
    public class MouseWheelData : InputDataBase
    {
        public MouseWheelData(MonotonicTimestamp timeStamp, long timeStampNative, bool isInjected, Vector2 currentPositionPx, int delta, ScrollDirection direction)
            : base(timeStamp, timeStampNative, isInjected)
        {
            CurrentPositionPx = currentPositionPx;
            Delta = delta;
            Direction = direction;
        }

        public Vector2 CurrentPositionPx { get; private set; }

        public int Delta { get; private set; }

        public ScrollDirection Direction { get; private set; }
    }
}
