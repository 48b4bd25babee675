/*
 * Holds one mouse button event: cursor position in pixels, which button, and its state, with the
 * timestamps and injected flag passed to the base class.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    public class MouseButtonData : InputDataBase
    {
        // ----- Interface Constructors ----- //

        public MouseButtonData(
            MonotonicTimestamp timeStamp,
            long timeStampNative,
            bool isInjected, 
            Vector2 currentPositionPx, 
            MouseButton button, 
            ButtonState buttonState) : base(timeStamp, timeStampNative, isInjected)
        {
            // The setters are private, so these values cannot be changed from outside the class
            // after construction.
            CurrentPositionPx = currentPositionPx;
            Button = button;
            State = buttonState;
        }

        // ----- Properties ----- //

        public Vector2 CurrentPositionPx { get; private set; }

        public MouseButton Button { get; private set; }

        public ButtonState State { get; private set; }

    }
}
