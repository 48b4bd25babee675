namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// State of a key or button. A press is the falling edge of the key line and a release the
    /// rising edge, so the edge names stand for Down and Up.
    /// </summary>
    public enum ButtonState
    {
        Up = 0, Released = Up, RisingEdge = Up,
        Down = 1, Pressed = Down, Pushed = Down, FallingEdge = Down,
    }
}
