namespace ZalreRia.SharedComponents.Utilities
{
    using System.Windows;
    using System.Windows.Forms;

    /// <summary>
    /// Mouse messages a low-level hook reports (the Windows message numbers).
    /// </summary>
    public enum MouseMessage
    {
        MouseMove = 0x0200,
        LeftDown = 0x0201,
        LeftUp = 0x0202,
        RightDown = 0x0204,
        RightUp = 0x0205,
        MiddleDown = 0x0207,
        MiddleUp = 0x0208,
        Wheel = 0x020A
    }

    /// <summary>
    /// One mouse event from a low-level mouse hook; the point is in screen pixels.
    /// </summary>
    public class LowLevelMouseEventArgs : System.EventArgs
    {
        public LowLevelMouseEventArgs(bool isInjected, MouseButtons button, MouseMessage mouseMessage, Point point)
        {
            IsInjected = isInjected;
            Button = button;
            MouseMessage = mouseMessage;
            Point = point;
        }

        public bool IsInjected { get; private set; }

        public MouseButtons Button { get; private set; }

        public MouseMessage MouseMessage { get; private set; }

        public Point Point { get; private set; }
    }
}
