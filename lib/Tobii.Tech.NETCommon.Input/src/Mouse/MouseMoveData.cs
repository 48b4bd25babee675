using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    /// <summary>
    /// One move: the cursor position and the device's relative motion, both in pixels.
    /// </summary>
    public class MouseMoveData : InputDataBase
    {
        public MouseMoveData(MonotonicTimestamp timeStamp, long timeStampNative, bool isInjected, Vector2 currentPositionPx, Vector2 deltaPx)
            : base(timeStamp, timeStampNative, isInjected)
        {
            CurrentPositionPx = currentPositionPx;
            DeltaPx = deltaPx;
        }

        public Vector2 CurrentPositionPx { get; private set; }

        public Vector2 DeltaPx { get; private set; }
    }
}
