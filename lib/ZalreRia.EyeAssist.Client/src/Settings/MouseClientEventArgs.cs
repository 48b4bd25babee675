namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Forms;

    /// <summary>
    /// The kind of a mouse event seen by the server.
    /// </summary>
    public enum MouseEvent
    {
        MouseMove,
        LeftDown,
        LeftUp,
        RightDown,
        RightUp,
        MiddleDown,
        MiddleUp,
        Wheel
    }

    /// <summary>
    /// A mouse event seen by the server's input hooks.
    /// </summary>
    [DataContract]
    public class MouseClientEventArgs : EventArgs
    {
        public MouseClientEventArgs(MouseEvent eventType, MouseButtons button, Point point, bool isInjected)
        {
            EventType = eventType;
            Button = button;
            Point = point;
            IsInjected = isInjected;
        }

        [DataMember]
        public MouseEvent EventType { get; private set; }

        [DataMember]
        public MouseButtons Button { get; private set; }

        /// <summary>
        /// The cursor position in screen pixels.
        /// </summary>
        [DataMember]
        public Point Point { get; private set; }

        /// <summary>
        /// True for events made by a program rather than by the mouse.
        /// </summary>
        [DataMember]
        public bool IsInjected { get; private set; }
    }
}
